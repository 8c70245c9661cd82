/*
 * Base for components that render part of the nearest parent InfoRoot. In Awake each one
 * subscribes to the root's OnInit and also runs OnRootInit once, so data set before it woke is
 * shown; it unsubscribes on destroy.
 */
using IxvoNo.FenleLin.UI;


namespace IxvoNo.UI.Elements.CompositionSystem.TeamInfo
{
    public abstract class Extension : ElementBase
    {
        InfoRoot infoRoot;
        protected InfoRoot InfoRoot
        {
            get
            {
                // The lookup result is cached, and a null result is looked up again on the next
                // access.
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

            InfoRoot.OnInit += OnRootInit;

            OnRootInit();
        }

        void OnDestroy()
        {
            InfoRoot.OnInit -= OnRootInit;
        }

        protected abstract void OnRootInit();
    }
}
