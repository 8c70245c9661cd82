/*
 * Binds the restart float button variant to its own prefab through the resources path attribute.
 */
using IxvoNo.Attributes.LocalResources;

namespace IxvoNo.UI.Controls
{
	[ResourcesPath("UI/Controls/ButtonIxvoNoRestartFloat")]
	public class ButtonIxvoNoRestartFloat : ButtonIxvoNo
	{
	}
}
