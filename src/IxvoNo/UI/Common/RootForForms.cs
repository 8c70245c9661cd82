using IxvoNo.Common.Promises;
using IxvoNo.Data.Enums;
using UnityEngine;
using UnityEngine.UI;

namespace IxvoNo.UI.Common
{
    /// <summary>
    /// The canvas that the IxvoNo.UI forms (Forms.Base.Create, e.g. the WelcomeScreen) are placed under, kept on the
    /// RootForForms layer. Its view is loaded by the UI node; the transform for the forms is handed out once the root has
    /// started, so that its canvas is set up before the first form arrives.
    /// </summary>
    public class RootForForms : MonoBehaviour
    {
        [SerializeField] private RectTransform formsRoot;

        private readonly Deferred<Transform> started = new Deferred<Transform>();

        /// <summary>
        /// Falls back to this object's transform when no formsRoot is assigned.
        /// </summary>
        private Transform FormsRoot => formsRoot != null ? formsRoot : transform;

        private void Awake()
        {
            // A view that already has a Canvas is left as it is.
            if (GetComponent<Canvas>() != null) return;

            // a view without its own canvas: the canvas, scaler and raycaster the forms need
            var canvas = gameObject.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // Placed five below the RootForForms layer value.
            canvas.sortingOrder = (int)UILayers.RootForForms - 5;

            IxvoNo.uGUIForms.Base.AddCanvasScaler(gameObject);

            gameObject.AddComponent<GraphicRaycaster>();
        }

        private void Start()
        {
            // Resolved in Start, after Awake has added the canvas. Callers that ask earlier wait
            // on the same promise.
            started.Resolve(FormsRoot);
        }

        /// <summary>The transform to place forms under; resolved once the root has started.</summary>
        public IPromise<Transform> GetRootTransformForForms()
        {
            return started;
        }
    }
}
