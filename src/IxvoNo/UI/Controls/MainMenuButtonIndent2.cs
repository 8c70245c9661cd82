/*
 * Main menu button variant loaded by Create when the indent level is 2.
 */
using IxvoNo.Attributes.LocalResources;

#pragma warning disable CS0109
#pragma warning disable CS0114

namespace IxvoNo.UI.Controls
{
	[ResourcesPath("UI/Controls/MainMenuButtonIndent2")]
	public class MainMenuButtonIndent2 : MainMenuButton
	{
	}
}
