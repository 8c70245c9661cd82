/*
 * Builds a resizable wall from pooled box-collider pieces laid along a circular arc around the up
 * axis instead of a flat plane. Setting ValueVecor3ElementsCount, directly or through SetValue,
 * snaps X to whole panels and Y to half panels. It then places full-height panels, an optional top
 * row of half-height panels and a grid of junctions, and resizes the product collider, scaled
 * transforms and banner to match. Positions are computed in flat panel space and bent by
 * CurvedPosition, while FlatPosition reverses that so baked meshes get UVs measured along the
 * unrolled surface. Awake must run before the first value is set, and so must Start when snapping
 * joints are generated.
 */
using System.Collections.Generic;

using IxvoNo.Data.Enums;
using IxvoNo.DTS.Localization;
using IxvoNo.Extensions;
using IxvoNo.Graphics;
using IxvoNo.Helpers;

using UnityEngine;

namespace IxvoNo.SceneControllers
{
    [AddComponentMenu("")] //Removing from component menu
    public class ProductControllerOptionPanelCurvedConstructor : ProductControllerOptionBase
    {
        #region Variables
        public BoxCollider JunctionElement; //element that's put in the corners
        public BoxCollider FullHeightElement; //element that's put in the middle
        public BoxCollider HalfHeightElement; //element that's put at the top of odd-height panels
        public BoxCollider ProductColliderToAdjustWithSize;
        public float VerticalPivotOffset; //data that gets added to get the model's avarage position 
        /// <summary>
        /// Radius of the arc in local units, with its center CurveRadius behind the origin along
        /// -z; every curve formula divides by it, so it must be non-zero.
        /// </summary>
        public float CurveRadius;  //Curving behavior configurations
        public Transform[] TransformsToScaleWithSize; //Scale some objects in the model according to the panel size
        public MeshBaker.MeshBakerSetup[] meshBakers;
        public bool generateSnappingJoints;

        ProductControllerOptionSnappingSwitcher snappingController;
        MeshBaker[] meshBakerInstances;

        /// <summary>
        /// Pools reuse their pieces across resizes, and each pool's first entry is the scene
        /// template itself.
        /// </summary>
        List<BoxCollider> junctionElements = new List<BoxCollider>();
        List<BoxCollider> fullHeightElements = new List<BoxCollider>();
        List<BoxCollider> halfHeightElements = new List<BoxCollider>();

        [System.Serializable]
        public struct AxisSettings
        {
            public bool Resize;
            public float DefaultSize;
            public float MaxSize;
            public LocalizationKeyKeeper NameKey;
        }
        public AxisSettings AxisXSettings;
        public AxisSettings AxisYSettings;
        /// <summary>
        /// Flags are combined with | so both axes can be reported at once.
        /// </summary>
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
            //Setting up MeshBaker
            meshBakerInstances = new MeshBaker[meshBakers.Length];
            for (int i = 0; i < meshBakers.Length; i++)
            {
                meshBakerInstances[i] = new MeshBaker(meshBakers[i]);
            }
        }
        void Start()
        {
            if (generateSnappingJoints)
            {
                // The setter uses this controller whenever generateSnappingJoints is on, so it has
                // to be created before the first resize.
                snappingController = gameObject.AddMissingComponent<ProductControllerOptionSnappingSwitcher>();
            }

            //Disable colliders only
            JunctionElement.enabled = false;
            FullHeightElement.enabled = false;
            HalfHeightElement.enabled = false;
        }

        Vector3 currentValue;
        public Vector3 ValueVecor3ElementsCount
        {
            get
            {
                return currentValue; //For calclulated elements count
            }
            set
            {
                int halfHeightCountX;
                // X allows only whole panels and Y allows half steps; e.g. a request of (2.4, 1.3)
                // becomes (2, 1.5) with half counts 4 and 3.
                currentValue.x = ApplyElementsCount(AxisXSettings, value.x, false, out halfHeightCountX);
                int halfHeightCountY;
                currentValue.y = ApplyElementsCount(AxisYSettings, value.y, true, out halfHeightCountY);
                currentValue.z = 0;
                Vector3 wholePanelSize;
                Vector3 surfaceSize;
                // surfaceSize is the unrolled flat size and wholePanelSize is the bounding box of
                // the arc; the two go to different consumers below.
                ApplyPanels(halfHeightCountX, halfHeightCountY, out wholePanelSize, out surfaceSize);
                ApplyJunctions(halfHeightCountX, halfHeightCountY);
                
                if (ProductColliderToAdjustWithSize)
                {
                    ProductColliderToAdjustWithSize.size = wholePanelSize;
                    // The arc bends toward -z, so the box is moved back by half its depth to
                    // enclose it.
                    ProductColliderToAdjustWithSize.center = new Vector3(0, wholePanelSize.y * 0.5f + VerticalPivotOffset, -wholePanelSize.z * 0.5f); //align model forward
                }

                if (TransformsToScaleWithSize != null)
                {
                    for (int i = 0; i < TransformsToScaleWithSize.Length; i++)
                    {
                        if (TransformsToScaleWithSize[i])
                        {
                            // Scaled to the arc's bounding box, not to the flat surface size.
                            TransformsToScaleWithSize[i].localScale = wholePanelSize;
                        }
                    }
                }

                var bannerMulti = gameObject.GetComponentAs<ProductControllerOptionBannerMulti>(false);
                if (bannerMulti)
                {
                    // Unlike the collider, the banner receives the unrolled surface size.
                    bannerMulti.ProductScaleChanged(surfaceSize);
                }

                for (int i = 0; i < meshBakerInstances.Length; i++)
                {
                    var meshBaker = meshBakerInstances[i];
                    // Captured so the lambda can map each vertex from the baker's space into this
                    // object's space before unrolling it.
                    var bakerTransform = meshBaker.transform;
                    meshBaker.Bake(transform);

                    meshBaker.UpdateUV1((localPos, originUV) =>
                    {
                        var newUv = originUV;

                        //Converting the baked vertex position into this object's local space
                        localPos = transform.InverseTransformPoint(bakerTransform.TransformPoint(localPos));

                        switch (meshBaker.mirrorXMode)
                        {
                            case MeshBaker.MirrorXMode.Legacy:
                                // In Legacy mode only the baker at index 1 has its x mirrored.
                                if (i == 1)
                                {
                                    localPos.x = -localPos.x;
                                }
                                break;
                            case MeshBaker.MirrorXMode.Mirror:
                                localPos.x = -localPos.x;
                                break;
                        }

                        //Unrolling the curved position into flat panel space
                        var flatPosition = FlatPosition(localPos);

                        if (meshBaker.recalculateUVX)
                        {
                            // Arc-length x is divided by the surface width and shifted so the
                            // center maps to 0.5; e.g. width 4 and flat x of -1 give u = 0.25.
                            newUv.x = flatPosition.x / surfaceSize.x + 0.5f;
                        }
                        if (meshBaker.recalculateUVY)
                        {
                            // Height above the pivot offset divided by surface height, so the
                            // bottom edge maps to 0 and the top edge to 1.
                            newUv.y = (flatPosition.y - VerticalPivotOffset) / surfaceSize.y;
                        }

                        return newUv;
                    });
                }
            }
        }

        Vector3 CurvedPosition(Vector3 flatPosition, out Quaternion rotation)
        {
            //Calculating a curved position using Flat Position (e.g. 2 units in Flat position = positions of points on cicle that has its center CurveRadius far behind world origin using "new position" of 2 in flat space)
            float angle = (flatPosition.x / CurveRadius) * Mathf.Rad2Deg;
            // Example: CurveRadius 2 and flat x of pi give 90 degrees, which puts a point with
            // flat z 0 at (2, y, -2) and turns the piece 90 degrees about the up axis; a positive
            // flat z moves the point outward from the arc's center.
            rotation = Quaternion.AngleAxis(angle, Vector3.up);
            return rotation * new Vector3(0, flatPosition.y, flatPosition.z + CurveRadius) - new Vector3(0, 0, CurveRadius);
        }

        Vector3 FlatPosition(Vector3 curvedPosition)
        {
            //Reverse curved position (see CurvedPosition(Vector3 flatPosition))
            Vector3 flatPosition;

            // Vector from the arc's center to the point, projected flat onto the horizontal plane.
            Vector3 baseVector = new Vector3(curvedPosition.x, 0, curvedPosition.z + CurveRadius); //Vector2FromTheCenterOfSphere
            // Vector3.Angle is unsigned and at most 180 degrees, so the sign is taken from x, and
            // the recovered flat x stays within plus or minus pi times CurveRadius.
            float angle = Vector3.Angle(baseVector, Vector3.forward) * Mathf.Sign(curvedPosition.x);
            flatPosition.x = CurveRadius * angle * Mathf.Deg2Rad;
            flatPosition.y = curvedPosition.y;
            // Radial distance beyond the circle; a point lying on the arc gives 0.
            flatPosition.z = baseVector.magnitude - CurveRadius;
            return flatPosition;
        }

        //Mostly same CustomPanelConstructor using some different methods to place objects
        void ApplyJunctions(int elementsHalvesCountX, int elementsHalvesCountY)
        {
            bool odd = elementsHalvesCountY % 2 == 1;
            // Junction rows count the half row as a full one, and the top line is lowered to the
            // half panel's top; e.g. 3 halves give 2 rows and 3 junction lines.
            int fullHeightCountY = (elementsHalvesCountY >> 1) + (odd ? 1 : 0);
            int fullHeightCountX = elementsHalvesCountX >> 1;
            // The grid has (columns + 1) by (rows + 1) junctions, stored column by column at index
            // x * (rows + 1) + y.
            PreparePool(junctionElements, JunctionElement, (fullHeightCountX + 1) * (fullHeightCountY + 1));

            if (generateSnappingJoints)
            {
                // A fresh list is created on every rebuild, only the bottom junctions (y == 0) are
                // added, and the controller is notified once after the loop.
                snappingController.SnappingPoints = new List<Transform>();
            }

            for (int x = 0; x <= fullHeightCountX; x++)
            {
                // Junction columns sit on panel edges centered on 0; e.g. 2 columns of width 1
                // give -1, 0 and 1.
                var xPlace = FullHeightElement.size.x * (-fullHeightCountX * 0.5f + x);
                for (int y = 0; y <= fullHeightCountY; y++)
                {
                    float yPlace = FullHeightElement.size.y * y + VerticalPivotOffset;
                    if (odd && y == fullHeightCountY)
                    {
                        // The top line of an odd-height wall sits at the half panel's top, not a
                        // full row higher.
                        yPlace = FullHeightElement.size.y * (y - 1) + HalfHeightElement.size.y + VerticalPivotOffset;
                    }
                    Quaternion rotation;
                    // Each piece is positioned and rotated by the same arc angle so that it
                    // follows the curve.
                    junctionElements[x * (fullHeightCountY + 1) + y].transform.localPosition = CurvedPosition(new Vector3(xPlace, yPlace, 0), out rotation);
                    junctionElements[x * (fullHeightCountY + 1) + y].transform.localRotation = rotation;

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

        void ApplyPanels(int elementsHalvesCountX, int elementsHalvesCountY, out Vector3 boundsSize, out Vector3 surfaceSize)
        {
            bool odd = elementsHalvesCountY % 2 == 1;
            // Unlike the junction rows, panel rows count only full panels; the half row is placed
            // separately below.
            int fullHeightCountY = elementsHalvesCountY >> 1;
            int fullHeightCountX = elementsHalvesCountX >> 1;
            PreparePool(fullHeightElements, FullHeightElement, fullHeightCountX * fullHeightCountY);
            PreparePool(halfHeightElements, HalfHeightElement, odd ? fullHeightCountX : 0);
            for (int x = 0; x < fullHeightCountX; x++)
            {
                // Panel centers sit half a width inside the junction columns; e.g. 2 columns of
                // width 1 give -0.5 and 0.5.
                var xPlace = FullHeightElement.size.x * (-(fullHeightCountX - 1) * 0.5f + x);
                for (int y = 0; y < fullHeightCountY; y++)
                {
                    float yPlace = FullHeightElement.size.y * (0.5f + y) + VerticalPivotOffset;
                    Quaternion rotation;
                    fullHeightElements[x * fullHeightCountY + y].transform.localPosition = CurvedPosition(new Vector3(xPlace, yPlace, 0), out rotation);
                    fullHeightElements[x * fullHeightCountY + y].transform.localRotation = rotation;
                }
                if (odd)
                {
                    // The half panel's center sits above all full rows by half of its own height.
                    float yPlace = FullHeightElement.size.y * fullHeightCountY + HalfHeightElement.size.y * 0.5f + VerticalPivotOffset;
                    Quaternion rotation;
                    halfHeightElements[x].transform.localPosition = CurvedPosition(new Vector3(xPlace, yPlace, 0), out rotation);
                    halfHeightElements[x].transform.localRotation = rotation;
                }
            }
            // Flat, unrolled size with zero depth; e.g. 2 columns of width 1 and 3 halves, with
            // full height 1 and half height 0.5, give (2, 1.5, 0).
            surfaceSize = new Vector3(fullHeightCountX * FullHeightElement.size.x, fullHeightCountY * FullHeightElement.size.y + (odd ? HalfHeightElement.size.y : 0), 0);
            boundsSize = CalcBoundsSize(surfaceSize);
        }
        Vector3 CalcBoundsSize(Vector3 surfaceSize)
        {
            // Angle spanned by the arc in radians; e.g. width 2 on radius 2 spans 1 radian, giving
            // a chord of 4·sin(0.5) ≈ 1.92 and a depth of 2·(1 − cos 0.5) ≈ 0.24.
            float angle = surfaceSize.x / CurveRadius;

            Vector3 result;
            // Beyond half a circle the width is capped at the diameter.
            result.x = CurveRadius * 2 * (angle > Mathf.PI ? 1 : Mathf.Sin(angle * 0.5f));
            result.y = surfaceSize.y;
            // Depth is the sagitta R·(1 − cos of half the angle), which reaches the diameter at a
            // full turn and is held at the diameter beyond it.
            result.z = CurveRadius * (angle > (Mathf.PI * 2) ? 2 : 1 - Mathf.Cos(angle * 0.5f));
            return result;
        }
        void PreparePool(List<BoxCollider> pool, BoxCollider prefab, int elementsRequired)
        {
            // An empty pool is seeded with the template itself, so the template counts as the
            // first piece and is hidden or shown like any clone.
            if (pool.Count == 0)
            {
                pool.Add(prefab);
            }
            while (pool.Count < elementsRequired)
            {
                // Clones copy the template's parent and local transform, and the caller then
                // overwrites their positions and rotations.
                var newCollider = Instantiate(prefab);
                newCollider.transform.SetParent(prefab.transform.parent);
                newCollider.transform.localRotation = prefab.transform.localRotation;
                newCollider.transform.localScale = prefab.transform.localScale;
                newCollider.transform.localPosition = prefab.transform.localPosition;
                pool.Add(newCollider);
            }
            for (int i = 0; i < pool.Count; i++)
            {
                // Surplus pieces are hidden rather than destroyed, so shrinking and growing again
                // reuses them; when zero pieces are required, even the template is hidden.
                pool[i].gameObject.SetActive(i < elementsRequired);
            }
        }
        float ApplyElementsCount(AxisSettings settings, float newSizeValue, bool allowHalves, out int elementsHalvesCount)
        {
            // A non-resizable axis ignores the request and uses DefaultSize; a resizable one is
            // capped at MaxSize and otherwise bounded only by the minimum applied below.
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
                // Half steps: 1.3 becomes 3 halves, and anything that rounds below one half
                // becomes 1.
                elementsHalvesCount = Mathf.Max(Mathf.RoundToInt(newSizeValue * 2), 1);
            }
            else
            {
                // Whole panels only, so the half count is always even and at least 2; e.g. 0.2
                // rounds to 0, is raised to 1 and becomes 2 halves.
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
            // An unparsable string falls back to the default sizes, which still pass through the
            // same snapping and placement.
            if (Serializator.TryStringToVector3(newValue, out value))
            {
                ValueVecor3ElementsCount = value;
            }
            else
            {
                ValueVecor3ElementsCount = new Vector3(AxisXSettings.DefaultSize, AxisYSettings.DefaultSize, 0);
            }
        }
    }
}
