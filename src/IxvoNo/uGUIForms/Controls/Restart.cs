/*
 * A round button with no behavior of its own beyond RoundButton.
 */
namespace IxvoNo.uGUIForms.Controls
{
    public class Restart : RoundButton
    {
    }
}
