/*
 * Replaces the per-option toggle with a row of copies of the selected option's ActivatingObject,
 * spread along one resizable axis under centerPivot. Awake subscribes to that axis's size from the
 * IResizable component, builds the row, then hides the original ActivatingObjects so that only the
 * copies show. ApplyOption stores the selected template in originObject and rebuilds from scratch,
 * while a size change keeps the existing copies and only adds, removes and repositions them. The
 * copy count grows with the available length and never drops below minObjectsCount.
 */
using IxvoNo.Helpers;
using IxvoNo.Interfaces.Products.Options;
using System.Collections.Generic;
using IxvoNo.Common;
using IxvoNo.Common.StatefulEvent;
using UnityEngine;

namespace IxvoNo.SceneControllers
{
    [AddComponentMenu("")]
    [RequireComponent(typeof(IResizable))]
    public class ProductControllerOptionOptionsAlongSide : ProductControllerOptionOptions
    {
        [SerializeField] private Axis axis = Axis.X;
        [SerializeField] private Transform centerPivot;

        [SerializeField] private float distanceBetweenObjects = 0.5f;
        [SerializeField] private int minObjectsCount = 2;
        [SerializeField] private float offsetFromEdge = 0.1f;
        [SerializeField] private bool expandToFill;

        /// <summary>
        /// Copies currently placed; the copy at index i is positioned at orig + dis * i along the
        /// axis.
        /// </summary>
        private readonly List<Transform> existingObjects = new List<Transform>();
        private GameObject originObject;
        private IStatefulEvent<float> productSize;

        protected override void Awake()
        {
            base.Awake();
            var resizable = GetComponent<IResizable>();
            if (resizable == null)
            {
                Debug.LogErrorFormat("ProductControllerOptionOptionsAlongSide requires IProductResizable component (go:{0})", name);
            }
            else if (resizable.IsAxisResizable(axis))
            {
                productSize = resizable.GetAxisSize(axis);
                productSize.OnValueChanged += OnProductSizeChanged;
                // Builds from whatever originObject holds at this point; if none is set yet, this
                // only clears the list.
                InstallObjects(true);
            }
            else
            {
                Debug.LogErrorFormat("ProductControllerOptionOptionsAlongSide requires axis {0} as resizable (go:{1})", axis, name);
            }

            // The originals serve only as templates for Instantiate, so each copy has to be
            // activated explicitly when it is created.
            DisableOriginObjects();
        }

        private void OnProductSizeChanged(float newSize)
        {
            // Passing false keeps the existing copies, so a resize only adjusts their count and
            // positions.
            InstallObjects(false);
        }

        protected override void ApplyOption()
        {
            for (var i = 0; i < Options.Length; i++)
            {
                var option = Options[i];
                if (option.ActivatingObject != null && currentOption == option.NameKey)
                {
                    originObject = option.ActivatingObject;
                    InstallObjects(true);
                    return;
                }
            }

            // No option with an object matches the current key, so the rebuild below only destroys
            // the current copies.
            originObject = null;
            InstallObjects(true);
        }

        private void DisableOriginObjects()
        {
            for (var i = 0; i < Options.Length; i++)
            {
                if (Options[i].ActivatingObject != null)
                {
                    Options[i].ActivatingObject.SetActive(false);
                }
            }
        }

        private void InstallObjects(bool destroyExistingObjects)
        {
            if (destroyExistingObjects)
            {
                foreach (var t in existingObjects)
                {
                    Destroy(t.gameObject);
                }

                existingObjects.Clear();
            }

            if (originObject != null && productSize != null)
            {
                var origSize = productSize.Value;
                var availSize = origSize - (offsetFromEdge * 2f);

                var objCount = minObjectsCount;
                if (availSize > 0f)
                {
                    // Example: size 2, offsetFromEdge 0.1 and distanceBetweenObjects 0.5 give
                    // availSize 1.8 and 1 + floor(3.6) = 4 copies, unless minObjectsCount is
                    // larger.
                    objCount = Mathf.Max(objCount, 1 + Mathf.FloorToInt(availSize / distanceBetweenObjects));
                }

                while (existingObjects.Count > objCount)
                {
                    // Removes from the front; the copies that remain are all repositioned below.
                    Destroy(existingObjects[0].gameObject);
                    existingObjects.RemoveAt(0);
                }

                while (existingObjects.Count < objCount)
                {
                    var newObject = Instantiate(originObject, centerPivot);
                    // The template was deactivated in Awake, so the copy starts inactive and must
                    // be switched on.
                    newObject.SetActive(true);
                    newObject.transform.localRotation = Quaternion.identity;
                    newObject.transform.localScale = Vector3.one;

                    existingObjects.Add(newObject.transform);
                }

                // A single copy sits on the pivot; this case also avoids the division by objCount
                // - 1 below.
                if (objCount == 1)
                {
                    existingObjects[0].localPosition = Vector3.zero;
                    return;
                }

                // Example: size 2, offset 0.1, 4 copies and spacing 0.5 give orig -0.9. Without
                // expandToFill, end is 0.6 and the positions are -0.9, -0.4, 0.1 and 0.6, packed
                // from one edge. With expandToFill, end is 0.9 and the spacing becomes 0.6,
                // spreading the copies from edge to edge.
                var orig = -origSize * 0.5f + offsetFromEdge;
                var end = expandToFill 
                    ? -orig
                    : orig + distanceBetweenObjects * (objCount - 1);
                var dis = (end - orig) / (objCount - 1);

                for (var i = 0; i < existingObjects.Count; i++)
                {
                    var pos = Vector3.zero;
                    // The axis enum's numeric value is used directly as the Vector3 component
                    // index (0 x, 1 y, 2 z).
                    pos[(int)axis] = orig + dis * i;
                    existingObjects[i].localPosition = pos;
                }
            }
        }
    }
}
