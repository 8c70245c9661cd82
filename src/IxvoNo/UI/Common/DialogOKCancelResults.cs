/*
 * Result of a two-button dialog: OK or Cancel.
 */
namespace IxvoNo.UI.Common
{
	public enum DialogOKCancelResults
	{
		OK,
		Cancel
	}
}
