/*
 * Toggle variant returned by CreateVerticalLayoutNoBackground; it adds no members to ToggleIxvoNo.
 */
namespace IxvoNo.UI.Controls
{
	public class ToggleIxvoNoVerticalLayoutNoBackground : ToggleIxvoNo
	{
	}
}
