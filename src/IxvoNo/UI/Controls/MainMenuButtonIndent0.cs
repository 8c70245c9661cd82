/*
 * Main menu button variant for indent level 0, which Create also uses as its fallback.
 */
using IxvoNo.Attributes.LocalResources;

#pragma warning disable CS0109

namespace IxvoNo.UI.Controls
{
	[ResourcesPath("UI/Controls/MainMenuButtonIndent0")]
	public class MainMenuButtonIndent0 : MainMenuButton
	{
	}
}
