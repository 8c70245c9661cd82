/*
 * Destroyable UI controller with one Switch operation.
 */
namespace IxvoNo
{
	public interface IUIController : Destroyable
	{
		void Switch();
	}
}
