/*
 * Toggle variant with its own prefab, returned anchored by CreateFloat.
 */
using IxvoNo.Attributes.LocalResources;

namespace IxvoNo.UI.Controls
{
	[ResourcesPath("UI/Controls/ToggleIxvoNoFloat")]
	public class ToggleIxvoNoFloat : ToggleIxvoNo
	{
	}
}
