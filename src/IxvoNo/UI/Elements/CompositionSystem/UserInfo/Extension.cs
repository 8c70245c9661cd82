/*
 * Base for user info parts: it finds and caches the nearest InfoRoot above and subscribes to its
 * OnInit. It also runs OnRootInit once in Awake, so state set before this component woke is
 * applied immediately.
 */
namespace IxvoNo.UI.Elements.CompositionSystem.UserInfo
{
    public abstract class Extension : IxvoNo.FenleLin.UI.ElementBase
    {
        private InfoRoot infoRoot;
        protected new InfoRoot InfoRoot
        {
            get
            {
                if (infoRoot == null)
                    infoRoot = GetComponentInParent<InfoRoot>();
                return infoRoot;
            }
        }

        protected abstract void OnRootInit();

        protected override void Awake()
        {
            base.Awake();
            InfoRoot.OnInit += OnRootInit;
            OnRootInit();
        }
        
        /// <summary>
        /// Unsubscribing on destroy stops the root from calling into a destroyed component on a
        /// later initialization.
        /// </summary>
        private void OnDestroy() => InfoRoot.OnInit -= OnRootInit;
    }
}
