/*
 * Base for the parts of a document info element: each part finds its InfoRoot in a parent once,
 * caches it, and redraws in OnRootInit.
 */
using IxvoNo.FenleLin.UI;

namespace IxvoNo.UI.Elements.CompositionSystem.DocumentInfo
{
	public abstract class Extension : ElementBase
	{
		InfoRoot infoRoot;

		protected abstract void OnRootInit();

		protected InfoRoot InfoRoot
		{
			get
			{
				if (infoRoot == null)
				{
					infoRoot = GetComponentInParent<InfoRoot>();
				}

				return infoRoot;
			}
		}

		protected override void Awake()
		{
			base.Awake();

			this.InfoRoot.OnInit += OnRootInit;
			// Draws at once so the part reflects whatever data the root already holds.
			this.OnRootInit();
		}

		private void OnDestroy()
		{
			this.InfoRoot.OnInit -= OnRootInit;
		}
	}
}
