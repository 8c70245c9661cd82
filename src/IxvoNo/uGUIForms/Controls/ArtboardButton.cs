/*
 * Declares a simple button type that adds nothing to its base class.
 */
namespace IxvoNo.uGUIForms.Controls
{
    public class ArtboardButton : SimpleButton
    {
    }
}
