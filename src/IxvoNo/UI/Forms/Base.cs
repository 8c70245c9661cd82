/*
 * Base for UI forms that are instantiated from a prefab under the UI root's form transform once
 * that transform is available. Each new form is registered with the UI root, and it unregisters
 * itself when destroyed.
 */
using IxvoNo.Common.Promises;
using IxvoNo.Data.Enums;
using IxvoNo.RootInterfaces;
using UnityEngine;

namespace IxvoNo.UI.Forms
{
	public abstract class Base : UI.Common.Base
	{
		private IUIRoot uiRoot;
		
		public abstract UILayers myUILayer { get; }
		
		protected static IPromise<T> Create<T>() where T : Base
		{
			Deferred<T> result = new Deferred<T>();

			// The promise resolves only after the parent transform arrives; if that lookup fails,
			// the returned promise is rejected and no instance is made.
			Core_old.GetUIRoot().GetRootTransformForUIForms().Done(delegate(Transform parentTransform)
			{
				T prefab = Root.Root.LocalResources.GetPrefab<T>(true);
				RectTransform prefabRect = prefab.GetComponent<RectTransform>();
				T copy = MonoBehaviour.Instantiate(prefab);
				RectTransform rect = copy.GetComponent<RectTransform>();
				// Scale, anchors and offsets are copied from the prefab after parenting so the
				// copy keeps the prefab's layout under its new parent.
				rect.SetParent(parentTransform);
				rect.localScale = prefabRect.localScale;
				rect.anchorMin = prefabRect.anchorMin;
				rect.anchorMax = prefabRect.anchorMax;
				rect.offsetMin = prefabRect.offsetMin;
				rect.offsetMax = prefabRect.offsetMax;
				
				// Kept so OnDestroy can unregister; a form not made through Create leaves this
				// null and skips unregistering.
				copy.uiRoot = Core_old.GetUIRoot();
				copy.uiRoot.RegisterForm(copy);
				
				result.Resolve(copy);
			}).Fail(()=>result.Reject());

			return result;
		}

		protected void DestroyForm()
		{
			Destroy(gameObject);
		} 

		protected virtual void OnDestroy()
		{
			if (uiRoot != null)
			{
				uiRoot.UnregisterForm(this);
			}
		}
	}
}
