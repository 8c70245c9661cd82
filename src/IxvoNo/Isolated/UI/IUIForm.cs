/*
 * Minimal form contract: a form that can be shown.
 */
namespace IxvoNo.Isolated.UI
{
	public interface IUIForm
	{
		void Show();
	}
}
