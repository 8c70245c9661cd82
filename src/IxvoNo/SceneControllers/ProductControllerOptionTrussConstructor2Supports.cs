/*
 * Builds a two-legged truss frame from box-collider pieces: two corner pieces at the top, a row of
 * X pieces between them and a column of Y pieces down each side. Requested sizes snap to whole
 * piece counts, so each stored size is the corner length plus a multiple of the piece length. The
 * ValueVecor3Size setter computes the counts first, then lays out the corners, the top row and the
 * legs. Each of these draws on a pool that starts with the prefab object itself and grows by
 * instantiating copies.
 */
using System.Collections.Generic;
using IxvoNo.DTS.Localization;
using IxvoNo.Data;
using IxvoNo.Data.Enums;
using IxvoNo.Helpers;
using IxvoNo.Interfaces.Products.Options;
using UnityEngine;

namespace IxvoNo.SceneControllers
{
    [AddComponentMenu("")]
    public class ProductControllerOptionTrussConstructor2Supports : ProductControllerOptionBase
    {
        public LocalizationKeyKeeper NameKey;
        public Vector3 InitialSize;
        public BoxCollider CornerElement;
        public BoxCollider XElement;
        public BoxCollider YElement;
        public AxisSettings AxisXSettings;
        public AxisSettings AxisYSettings;

        /// <summary>
        /// Pools only grow; surplus entries are deactivated, not destroyed.
        /// </summary>
        private readonly List<BoxCollider> cornerElements = new List<BoxCollider>();
        private readonly List<BoxCollider> xElements = new List<BoxCollider>();
        private readonly List<BoxCollider> yElements = new List<BoxCollider>();

        private Vector3 currentValue;

        public AxisUsed AxisAllowedToScale =>
            (AxisXSettings.Resize ? AxisUsed.X : AxisUsed.None) |
            (AxisYSettings.Resize ? AxisUsed.Y : AxisUsed.None);
        
        [System.Serializable]
        public struct AxisSettings
        {
            public bool Resize;
            public int MaxElements, MinElements;
        }

        public Vector3 ValueVecor3Size
        {
            get => currentValue;
            set
            {
                int xElementsCount;
                // Width reserves two corner widths and height one corner height, since both
                // corners sit on the top row.
                currentValue.x = ApplySize(AxisXSettings, InitialSize.x, value.x, 
                    CornerElement.size.x * 2, XElement.size.x, out xElementsCount);
                int yElementsCount;
                currentValue.y = ApplySize(AxisYSettings, InitialSize.y, value.y, 
                    CornerElement.size.y * 1, YElement.size.y, out yElementsCount);
                // Depth is never resized and stays at InitialSize.z.
                currentValue.z = InitialSize.z;

                // Runs after both ApplySize calls because the layout reads currentValue.
                ApplyCorners();
                ApplyX(xElementsCount);
                ApplyY(yElementsCount);
            }
        }

        private void ApplyCorners()
        {
            PreparePool(cornerElements, CornerElement, 2);

            // Origin is bottom centre: corners end flush with the side edges and the top; e.g.
            // width 1.4 and a 0.2 by 0.2 corner put the centres at (±0.6, height - 0.1).
            float x = currentValue.x * 0.5f - CornerElement.size.x * 0.5f;
            float y = currentValue.y * 1.0f - CornerElement.size.y * 0.5f;
            cornerElements[0].transform.localPosition = new Vector3(x, y, 0);
            cornerElements[1].transform.localPosition = new Vector3(-x, y, 0);
        }
        
        private void ApplyX(int elementsCount)
        {
            PreparePool(xElements, XElement, elementsCount);

            float y = currentValue.y * 1.0f - CornerElement.size.y * 0.5f;
            for (int i = 0; i < elementsCount; i++)
            {
                // Centres the row on x = 0; three pieces of width 0.5 land at -0.5, 0 and 0.5.
                float x = XElement.size.x * (-(elementsCount - 1) * 0.5f + i);
                xElements[i].transform.localPosition = new Vector3(x, y, 0);
            }
        }

        private void ApplyY(int elementsCount)
        {
            // Two pieces per level, one per leg, at even and odd indices.
            PreparePool(yElements, YElement, elementsCount * 2);

            float x = currentValue.x * 0.5f - CornerElement.size.x * 0.5f;
            for (int i = 0; i < elementsCount; i++)
            {
                // Stacks upward from y = 0; piece i is centred at (i + 0.5) times the piece
                // height.
                float y = YElement.size.y * (i + 0.5f);
                yElements[i * 2].transform.localPosition = new Vector3(x, y, 0);
                yElements[i * 2 + 1].transform.localPosition = new Vector3(-x, y, 0);
            }
        }

        private void PreparePool(List<BoxCollider> pool, BoxCollider prefab, int elementsRequired)
        {
            // The prefab object becomes the first element, so it is placed and toggled like any
            // copy; copies take its parent and local transform.
            if (pool.Count == 0) pool.Add(prefab);
            while (pool.Count < elementsRequired)
            {
                BoxCollider box = Instantiate(prefab);
                box.transform.SetParent(prefab.transform.parent);
                box.transform.localRotation = prefab.transform.localRotation;
                box.transform.localScale = prefab.transform.localScale;
                box.transform.localPosition = prefab.transform.localPosition;
                pool.Add(box);
            }

            for (int i = 0; i < pool.Count; i++)
            {
                // Deactivates entries beyond the required count; with zero required, even the
                // prefab object is hidden.
                pool[i].gameObject.SetActive(i < elementsRequired); 
            }
        }

        private float ApplySize(AxisSettings settings, float initialValue, 
            float newSizeValue, float minSize, float sizeStep, out int elementsCount)
        {
            // A disabled axis still snaps InitialSize to a whole piece count.
            if (settings.Resize == false)
                newSizeValue = initialValue;

            // Example: minSize 0.4, step 0.5 and a request of 1.6 give 2.4, rounded to 2 and
            // clamped to [MinElements, MaxElements], so the size becomes 0.4 + 0.5 × 2 = 1.4.
            float countDelta = (newSizeValue - minSize) / sizeStep;
            elementsCount = Mathf.Clamp(Mathf.RoundToInt(countDelta), settings.MinElements, settings.MaxElements);
            return minSize + sizeStep * elementsCount;
        }

        protected override string GetValue()
        {
            return Serializator.Vector3ToString(ValueVecor3Size);
        }

        protected override void SetValue(string newValue)
        {
            // Unparsable text falls back to InitialSize, which is snapped like any other value.
            ValueVecor3Size = Serializator.TryStringToVector3(newValue, out Vector3 newValueVec3)
                ? newValueVec3
                : InitialSize;
        }
    }
}
