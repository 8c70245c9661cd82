/*
 * Toggle variant with its own prefab, returned by CreateVerticalLayoutGreenBackground.
 */
using IxvoNo.Attributes.LocalResources;

namespace IxvoNo.UI.Controls
{
	[ResourcesPath("UI/Controls/ToggleIxvoNoVerticalLayoutGreenBackground")]
	public class ToggleIxvoNoVerticalLayoutGreenBackground : ToggleIxvoNo
	{
	}
}
