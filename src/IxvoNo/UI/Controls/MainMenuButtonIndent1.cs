/*
 * Main menu button variant loaded by Create when the indent level is 1.
 */
using IxvoNo.Attributes.LocalResources;

#pragma warning disable CS0109

namespace IxvoNo.UI.Controls
{
	[ResourcesPath("UI/Controls/MainMenuButtonIndent1")]
	public class MainMenuButtonIndent1 : MainMenuButton
	{
	}
}
