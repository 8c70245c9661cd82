/*
 * A runnable scenario with a single Run entry point.
 */
namespace IxvoNo.RootInterfaces
{
	public interface IScenario
	{
		void Run();
	}
}
