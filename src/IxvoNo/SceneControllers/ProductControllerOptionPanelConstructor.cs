using System.Collections.Generic;

using IxvoNo.Data.Enums;
using IxvoNo.DTS.Localization;
using IxvoNo.Extensions;
using IxvoNo.Graphics;
using IxvoNo.Helpers;

using UnityEngine;

namespace IxvoNo.SceneControllers
{
    /// <summary>
    /// Builds a panel wall from pooled colliders: full-height panels in a grid, one row of
    /// half-height panels on top for odd heights, and junctions at the grid corners. Sizes are
    /// tracked as counts of half units.
    /// </summary>
    [AddComponentMenu("")] //Removing from component menu
    public class ProductControllerOptionPanelConstructor : ProductControllerOptionBase
    {
        #region Vaiables
        public BoxCollider JunctionElement; //element that's put in the corners
        public BoxCollider FullHeightElement; //element that's put in the middle
        public BoxCollider HalfHeightElement; //element that's put at the top of odd-height panels
        public BoxCollider ProductColliderToAdjustWithSize;
        public float VerticalPivotOffset; //data that gets added to get the model's avarage position 
        public float ColliderZSize; //Single z size of single panels.When hovering the product, user needs as little cursor sliding as possible.
        public Transform[] TransformsToScaleWithSize; //Scale some objects in the model according to the panel size
        public MeshBaker.MeshBakerSetup[] meshBakers; //Baking (combining into one mesh) parts of the model
        public bool generateSnappingJoints;

        ProductControllerOptionSnappingSwitcher snappingController;
        MeshBaker[] meshBakerInstances;

        List<BoxCollider> junctionElements = new List<BoxCollider>();
        List<BoxCollider> fullHeightElements = new List<BoxCollider>();
        List<BoxCollider> halfHeightElements = new List<BoxCollider>();

        [System.Serializable]
        public struct AxisSettings //Data used to resize and label manageable axis of the panel
        {
            public bool Resize;
            public float DefaultSize;
            public float MaxSize;
            public LocalizationKeyKeeper NameKey;
        }
        public AxisSettings AxisXSettings;
        public AxisSettings AxisYSettings;
        public AxisUsed AxisAllowedToScale
        {
            get
            {
                return (AxisXSettings.Resize ? AxisUsed.X : AxisUsed.None)
                        | (AxisYSettings.Resize ? AxisUsed.Y : AxisUsed.None);
            }
        }
        #endregion

        protected override void Awake()
        {
            base.Awake();
            //Setting up meshbakers
            meshBakerInstances = new MeshBaker[meshBakers.Length];
            // One MeshBaker per setup, in the same order. The Legacy mirror mode relies on this
            // index.
            for (int i = 0; i < meshBakers.Length; i++)
            {
                meshBakerInstances[i] = new MeshBaker(meshBakers[i]);
            }
        }
        /// <summary>
        /// Only the collider components are disabled. The templates stay in the pools as visible
        /// elements, and clones instantiated later copy the disabled state. With
        /// generateSnappingJoints set, the value setter must not run before this, since
        /// ApplyJunctions uses snappingController.
        /// </summary>
        void Start()
        {
            if (generateSnappingJoints)
            {
                snappingController = gameObject.AddMissingComponent<ProductControllerOptionSnappingSwitcher>();
            }
            //Disable colliders
            JunctionElement.enabled = false;
            FullHeightElement.enabled = false;
            HalfHeightElement.enabled = false;
        }

        Vector3 currentValue;
        /// <summary>
        /// X is snapped to whole units and Y to half units, and Z is always stored as 0. Example:
        /// 2.4 by 1.3 becomes 2 by 1.5.
        /// </summary>
        public Vector3 ValueVecor3ElementsCount //Function changing panel setup when X and Y are changed. Z is readonly
        {
            get
            {
                return currentValue; //For calclulated elements count
            }
            set
            {
                int halfHeightCountX;
                currentValue.x = ApplyElementsCount(AxisXSettings, value.x, false, out halfHeightCountX);
                int halfHeightCountY;
                currentValue.y = ApplyElementsCount(AxisYSettings, value.y, true, out halfHeightCountY);
                currentValue.z = 0;
                var wholePanelSize = ApplyPanels(halfHeightCountX, halfHeightCountY); //Scale of the 3d model
                ApplyJunctions(halfHeightCountX, halfHeightCountY); //Call junctions refreshing

                if (ProductColliderToAdjustWithSize)
                {
                    // The collider spans the whole panel, centred horizontally and starting at
                    // VerticalPivotOffset.
                    ProductColliderToAdjustWithSize.size = wholePanelSize;
                    //New BoxCollider model size, adjusted for the model position in space
                    ProductColliderToAdjustWithSize.center = new Vector3(0, wholePanelSize.y * 0.5f + VerticalPivotOffset, 0);
                }

                //Looping through scalable objects and changing their scale
                if (TransformsToScaleWithSize != null)
                {
                    for (int i = 0; i < TransformsToScaleWithSize.Length; i++)
                    {
                        if (TransformsToScaleWithSize[i])
                        {
                            // Scale is set to the panel size directly, so these objects match the
                            // panel only if they are one unit in size.
                            TransformsToScaleWithSize[i].localScale = wholePanelSize;
                        }
                    }
                }

                //Refreshing the ProductControllerOptionBannerMulti if attached
                var bannerMulti = gameObject.GetComponentAs<ProductControllerOptionBannerMulti>(false);
                if (bannerMulti)
                {
                    bannerMulti.ProductScaleChanged(wholePanelSize);
                }

                //Rebaking meshes and recalculating their UVs
                for (int i = 0; i < meshBakerInstances.Length; i++)
                {
                    // Baking runs after all elements are placed, so the combined mesh reflects the
                    // new layout.
                    var meshBaker = meshBakerInstances[i];
                    meshBaker.Bake(transform);
                    meshBaker.UpdateUV1((localPos, originUV) =>
                    {
                        var newUv = originUV;

                        if (meshBaker.recalculateUVX)
                        {
                            switch (meshBaker.mirrorXMode)
                            {
                                case MeshBaker.MirrorXMode.Legacy:
                                    // Legacy mode mirrors only the baker at index 1.
                                    if (i == 1)
                                    {
                                        localPos.x = -localPos.x;
                                    }
                                    break;
                                case MeshBaker.MirrorXMode.Mirror:
                                    localPos.x = -localPos.x;
                                    break;
                            }

                            // Maps the panel width to 0..1, with the centre at 0.5. Example: width
                            // 3 and x 0.75 give 0.75.
                            newUv.x = (localPos.x / wholePanelSize.x) + 0.5f;
                        }

                        if (meshBaker.recalculateUVY)
                        {
                            // V runs from 0 at VerticalPivotOffset to 1 at the top of the panel.
                            newUv.y = (localPos.y - VerticalPivotOffset) / wholePanelSize.y;
                        }

                        return newUv;
                    });
                }
            }
        }

        /// <summary>
        /// Junction rows include the top edge of a half-height row. Example: 4 X halves and 3 Y
        /// halves give 3 columns by 3 rows, 9 junctions.
        /// </summary>
        void ApplyJunctions(int elementsHalvesCountX, int elementsHalvesCountY)
        {
            bool odd = elementsHalvesCountY % 2 == 1;
            int fullHeightCountY = (elementsHalvesCountY >> 1) + (odd ? 1 : 0);
            int fullHeightCountX = elementsHalvesCountX >> 1;

            //Ensuring there is enough junctions/joints to fill the panels avalying to user settings
            PreparePool(junctionElements, JunctionElement, (fullHeightCountX + 1) * (fullHeightCountY + 1));

            if (generateSnappingJoints)
            {
                snappingController.SnappingPoints = new List<Transform>();
            }

            for (int x = 0; x <= fullHeightCountX; x++) //Looping through preffered columns
            {
                // Junction columns are centred on 0. With 2 panel columns of width w, they sit at
                // -w, 0 and w.
                float xPlace = FullHeightElement.size.x * (-fullHeightCountX * 0.5f + x); //Calculating dot-to-dot distance and offsetting it to center panels evenly
                for (int y = 0; y <= fullHeightCountY; y++) //Looping through preffered rows
                {
                    float yPlace = FullHeightElement.size.y * y + VerticalPivotOffset; //Same thing, but for rows
                    // For an odd height, the last row sits on top of the half-height panels, not a
                    // full panel above.
                    if (odd && y == fullHeightCountY)
                    {
                        //Same thing, but for half-sized panels (odd heght requested)
                        yPlace = FullHeightElement.size.y * (y - 1) + HalfHeightElement.size.y + VerticalPivotOffset;
                    }
                    // The pool index is column-major: x * rows + y.
                    junctionElements[x * (fullHeightCountY + 1) + y].transform.localPosition = new Vector3(xPlace, yPlace, 0); //Setting new position for the junction or joint

                    // Only the bottom row becomes snap points, and the list is rebuilt on every
                    // call.
                    if (generateSnappingJoints && y == 0)
                    {
                        snappingController.SnappingPoints.Add(junctionElements[x * (fullHeightCountY + 1) + y].transform);
                    }
                }
            }

            if (generateSnappingJoints)
            {
                snappingController.NotifyAboutSnapPointsUpdate();
            }
        }

        /// <summary>
        /// Unlike ApplyJunctions, the half row is not counted as a row here: 3 Y halves give one
        /// full row plus one half row. Returns the overall size, with ColliderZSize as the depth.
        /// </summary>
        Vector3 ApplyPanels(int elementsHalvesCountX, int elementsHalvesCountY)
        {
            bool odd = elementsHalvesCountY % 2 == 1;
            int fullHeightCountY = elementsHalvesCountY >> 1;
            int fullHeightCountX = elementsHalvesCountX >> 1;

            //Ensuring there is enough panels to fill into requested rows and columns
            PreparePool(fullHeightElements, FullHeightElement, fullHeightCountX * fullHeightCountY);
            PreparePool(halfHeightElements, HalfHeightElement, odd ? fullHeightCountX : 0);
            for (int x = 0; x < fullHeightCountX; x++) //Looping through preffered columns
            {
                // Panel centres are offset half a column from the junctions. Two columns of width
                // w sit at -w/2 and w/2.
                var xPlace = FullHeightElement.size.x * (-(fullHeightCountX - 1) * 0.5f + x); //Calculating dot-to-dot distance and offsetting it to center panels evenly
                for (int y = 0; y < fullHeightCountY; y++) //Looping through preffered rows
                {
                    float yPlace = FullHeightElement.size.y * (0.5f + y) + VerticalPivotOffset; //Same thing, but for rows
                    fullHeightElements[x * fullHeightCountY + y].transform.localPosition = new Vector3(xPlace, yPlace, 0); //Setting new position for the panel
                }
                //Putting top half-panel in case of odd heights
                if (odd)
                {
                    float yPlace = FullHeightElement.size.y * fullHeightCountY + HalfHeightElement.size.y * 0.5f + VerticalPivotOffset;
                    halfHeightElements[x].transform.localPosition = new Vector3(xPlace, yPlace, 0);
                }
            }

            return new Vector3(fullHeightCountX * FullHeightElement.size.x, fullHeightCountY * FullHeightElement.size.y + (odd ? HalfHeightElement.size.y : 0), ColliderZSize);
        }

        /// <summary>
        /// The prefab itself is the first pool element and is reused. The pool never shrinks;
        /// entries beyond elementsRequired are only deactivated, so a count of 0 hides the prefab
        /// too. Clones copy the prefab's parent and local transform.
        /// </summary>
        void PreparePool(List<BoxCollider> pool, BoxCollider prefab, int elementsRequired)
        {
            //Ensuring there is an element of a certein type while it's not present in the pool, default: for junctions or joints
            if (pool.Count == 0)
            {
                pool.Add(prefab);
            }
            //Looping throug pool and instantinaite new clones if  required elements count doesn't suffice
            while (pool.Count < elementsRequired)
            {
                var newCollider = Instantiate(prefab);
                newCollider.transform.SetParent(prefab.transform.parent);
                newCollider.transform.localRotation = prefab.transform.localRotation;
                newCollider.transform.localScale = prefab.transform.localScale;
                newCollider.transform.localPosition = prefab.transform.localPosition;
                pool.Add(newCollider);
            }
            //Looping throug pool to disable items it the pool is too big
            for (int i = 0; i < pool.Count; i++)
            {
                pool[i].gameObject.SetActive(i < elementsRequired);
            }
        }

        /// <summary>
        /// Without Resize, the requested size is ignored. MaxSize caps it only from above. The
        /// floor is one half on Y (0.5) and one whole unit on X, whose half count is always even.
        /// RoundToInt rounds halves to even, so 2.5 becomes 2.
        /// </summary>
        float ApplyElementsCount(AxisSettings settings, float newSizeValue, bool allowHalves, out int elementsHalvesCount)
        {
            if (!settings.Resize)
            {
                newSizeValue = settings.DefaultSize;
            }
            else
            {
                newSizeValue = Mathf.Min(newSizeValue, settings.MaxSize);
            }

            if (allowHalves)
            {
                elementsHalvesCount = Mathf.Max(Mathf.RoundToInt(newSizeValue * 2), 1);
            }
            else
            {
                elementsHalvesCount = Mathf.Max(Mathf.RoundToInt(newSizeValue), 1) * 2;
            }
            return elementsHalvesCount * 0.5f;
        }
        protected override string GetValue()
        {
            return Serializator.Vector3ToString(ValueVecor3ElementsCount);
        }

        protected override void SetValue(string newValue)
        {
            Vector3 value;
            if (Serializator.TryStringToVector3(newValue, out value))
            {
                ValueVecor3ElementsCount = value;
            }
            else
            {
                // Unparseable text resets both axes to their default sizes.
                ValueVecor3ElementsCount = new Vector3(AxisXSettings.DefaultSize, AxisYSettings.DefaultSize, 0);
            }
        }
    }
}
