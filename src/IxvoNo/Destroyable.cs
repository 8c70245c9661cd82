/*
 * Contract for objects that report whether they are still alive.
 */
namespace IxvoNo
{
	public interface Destroyable
	{
		bool IsAlive { get; }
	}
}
