/*
 * Creates and shows UI forms. Each form type is instantiated once under the behind canvas,
 * registered with the layer taken from its UILayer attribute, and kept in a list sorted by that
 * layer. Later requests reuse the existing instance. Start puts one canvas in overlay mode, and
 * attaches the other to the camera just inside its far clip plane so it renders behind the 3D
 * scene.
 */
using IxvoNo.Attributes.LocalResources;
using IxvoNo.Common;
using IxvoNo.Data;
using IxvoNo.Data.Enums;
using IxvoNo.Common.Promises;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace IxvoNo.Isolated.UI
{
    [ResourcesPath("UI/UIController")]
    public class UIController : MonoBehaviour, IUIController, Destroyable
    {
        [SerializeField]
        private Canvas formsRootInFront;

        [SerializeField]
        private Canvas formsRootBehind;

        public bool IsAlive
        {
            get
            {
                return this != null;
            }
        }

        private void Start()
        {
            formsRootInFront.renderMode = RenderMode.ScreenSpaceOverlay;
            // The behind canvas needs a camera, and the next statement reads worldCamera, so the
            // attach call must run before it.
            formsRootBehind.renderMode = RenderMode.ScreenSpaceCamera;
            Root.Root.CameraController.AttachCameraToCanvas(formsRootBehind);

            //so background will not go in front of 3D objects behind
            formsRootBehind.planeDistance = formsRootBehind.worldCamera.farClipPlane * 0.9999f;
        }

        /// <summary>
        /// allForms holds every created form sorted by layer; formLayers gives the sort key for
        /// each one, and both lists gain an entry together in Create.
        /// </summary>
        private List<IUIForm> allForms = new List<IUIForm>();
        private Dictionary<IUIForm, int> formLayers = new Dictionary<IUIForm, int>();

        /// <summary>
        /// Creation and display are synchronous, so the promise is returned already resolved.
        /// </summary>
        private IPromise<T> Show<T>() where T : Component, IUIForm
        {
            var formToShow = GetExisting<T>();

            if (formToShow == null)
            {
                formToShow = Create<T>();
            }
            formToShow.Show();			

            return new Deferred<T>().Resolve(formToShow);
        }

        private T GetExisting<T>() where T : Component, IUIForm
        {
            T formComponent = null;
            // Returns the first registered form castable to T, so a subclass instance of T also
            // counts as existing; null when none matches.
            for (int i = 0, iMax = allForms.Count - 1; i <= iMax; i++)
            {
                formComponent = allForms[i] as T;
                if (formComponent != null)
                {
                    break;
                }
            }

            return formComponent;
        }

        private T Create<T>() where T : Component, IUIForm
        {
            // Every form is parented under formsRootBehind whatever its layer; the layer value
            // only orders allForms.
            var formComponent = Root.Root.LocalResources.GetInstance<T>(formsRootBehind.transform);

            var attribute = AttributeUtil.GetAttributeOfType<UILayerAttribute, T>();
            if (attribute != null)
            {
                formLayers.Add(formComponent, (int)attribute.GetLayer());
            }
            else
            {
                // A form without the attribute still gets layer 0 so the sort comparer never
                // misses a key.
                formLayers.Add(formComponent, 0);
                Core_old.GetLogKeeper().LogError(GetType(), DTS.Enums.LocalizationKey._ERROR_9, "UI form {0} doesn't linked to any UI layer", typeof(T).Name);
            }

            allForms.Add(formComponent);
            // The list is re-sorted after each add; List.Sort is not stable, so forms sharing a
            // layer can change relative order.
            allForms.Sort((IUIForm x, IUIForm y) =>
            {
                return formLayers[x].CompareTo(formLayers[y]);
            });

            return formComponent;
        }

        #region API

        public void Switch()
        {
            // The returned promise is ignored because it is already resolved.
            this.Show<Forms.ClickThrough>();
        }

        #endregion
    }

    /// <summary>
    /// One attribute per class and not inherited, so a subclass form needs its own attribute or it
    /// falls to layer 0 with an error.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    internal class UILayerAttribute : Attribute
    {
        UILayers layer;

        public UILayerAttribute(UILayers layer)
        {
            this.layer = layer;
        }

        public UILayers GetLayer()
        {
            return layer;
        }
    }
}
