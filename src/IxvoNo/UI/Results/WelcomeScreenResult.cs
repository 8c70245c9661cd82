/*
 * Groups promises for the welcome screen's init, show, animation-completed and hide stages.
 */
using IxvoNo.Common.Promises;

namespace IxvoNo.UI.Results
{
	public struct WelcomeScreenResult
	{
		public IPromise OnInit;
		public IPromise OnShow;
		public IPromise OnAnimationCompleted;
		public IPromise OnHide;
	}

}
