/*
 * Checks asynchronously whether the app version is current, and can close the app to start an
 * installer.
 */
using IxvoNo.Common.Promises;

namespace IxvoNo.RootInterfaces
{
	public interface IApplicationUpdater
	{
		IPromise CheckThatMyAppVersionIsRecent();

		void CloseApplicationAndStartInstaller();
	}
}
