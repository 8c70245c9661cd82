/*
 * Declares a round button type that adds no members of its own.
 */
namespace IxvoNo.uGUIForms.Controls
{
    public class Accept : RoundButton
    {
    }
}
