/*
 * Treats the selected products as one unit for dragging, rotating, scaling and stacking. It keeps
 * a shared center, combined bounds and a group yaw, and Recalculate rebuilds all three from the
 * product controllers after each change. During a drag, DragStarted records the start point and
 * Translate steers each step toward the drag target. Translate then runs clip-on and smart clamp
 * reconciliation, and DragFinished may undo the vertical drift. PrepareRaycastGrid must run before
 * CheckUnoccupiedSpaceBeneathMe, which sphere-casts from that grid to find free height below the
 * group.
 */
using IxvoNo.API.Enums;
using IxvoNo.Common.Extensions;
using IxvoNo.Data;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using IxvoNo.DTS.Products;
using IxvoNo.Interfaces.Products;
using IxvoNo.NodeSystem;
using IxvoNo.NodeSystem.Nodes.SC;
using IxvoNo.Root;
using IxvoNo.SceneControllers;
using IxvoNo.SceneControllers.SmartClamps;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
namespace IxvoNo.NodeSystem.Nodes.SC
{
    /// <summary>
    /// Most members assume at least one product, each with its SceneInstance set. Several methods
    /// index products[0] directly.
    /// </summary>
    public class ProductsGroup : IProductsSelection
    {
        /// <summary>
        /// A private copy whose order matters, because rotationOffsets is keyed by index and
        /// raycastGrid lives in the first product's space.
        /// </summary>
        public List<Product> products { get; private set; }
        /// <summary>
        /// Group yaw in degrees. Each product's yaw is this value plus its entry in
        /// rotationOffsets.
        /// </summary>
        public float rotationAroundY { get; private set; }
        /// <summary>
        /// The mean of the products' GetCenter values, not the center of bounds.
        /// </summary>
        public Vector3 center { get; private set; }
        public Bounds bounds { get; private set; }
        public Vector3 GetCenter() => this.center;
        /// <summary>
        /// The mean center lifted by half the bounds height. For example, a center at y 0 with
        /// extents.y 0.5 gives y 0.5.
        /// </summary>
        public Vector3 GetBoundsCenter() => this.center + Vector3.up * this.bounds.extents.y;
        public Bounds GetBounds() => this.bounds;

        /// <summary>
        /// Each product's yaw minus the group yaw, keyed by list index. It is rebuilt on every
        /// Recalculate.
        /// </summary>
        private Dictionary<int, float> rotationOffsets;

        private DragData dragData;
        /// <summary>
        /// Sample points in the first product's local space, so they follow the group as it moves.
        /// Null until PrepareRaycastGrid runs.
        /// </summary>
        private List<Vector3> raycastGrid;

        #region Struct: DragData
        /// <summary>
        /// Offsets accumulate into currentPoint, while startPoint stays fixed so axis-restricted
        /// dragging measures from where the drag began.
        /// </summary>
        private struct DragData
        {
            public bool draggingNow;
            public Vector3 startPoint;
            public Vector3 currentPoint;
        } 
        #endregion

        /// <summary>
        /// The group yaw is read before Recalculate so that offsets are measured against it.
        /// Recalculate needs at least one product, and with none the missing bounds throws.
        /// </summary>
        public ProductsGroup(List<Product> products)
        {
            this.products = new List<Product>(products);

            this.rotationAroundY = 0;

            if (this.products.Count > 0)
                this.rotationAroundY = this.products[0].SceneInstance.transform.rotation.ToYRotation();

            this.Recalculate();
        }
        public ProductsGroup Copy()
        {
            // Clones all product data in one call and pairs each clone with its original prefab by
            // index. This relies on the clone list keeping the same order and count.
            List<ProductData> copiedProductsData = ProductCloneUtility.CloneProducts(this.products.ConvertAll(product => product.GetProductdData()));
            List<Product> copiedProducts = new List<Product>(this.products.Count);

            for (int i = 0; i < products.Count; i++)
                copiedProducts.Add(new Product(copiedProductsData[i], products[i].BasePrefab));

            return new ProductsGroup(copiedProducts);
        }

        /// <summary>
        /// rotationAroundY is unchanged, so the new products' offsets are relative to the existing
        /// group yaw.
        /// </summary>
        public void AddProducts(List<Product> newProducts)
        {
            this.products.AddRange(newProducts);

            this.Recalculate();
        }

        /// <summary>
        /// Both points start at the current center, and train controllers are notified only after
        /// this state is set.
        /// </summary>
        public void DragStarted()
        {
            this.dragData.draggingNow = true;
            this.dragData.startPoint = this.center;
            this.dragData.currentPoint = this.center;

            SendDragStartedToTrain();
        }
        /// <summary>
        /// If the horizontal distance from the drag start is below the stacking threshold, the
        /// drag's height change is undone. Comparing squared lengths avoids a square root.
        /// TranslateVertical runs before draggingNow is cleared, so it goes through Translate's
        /// drag path.
        /// </summary>
        public void DragFinished()
        {
            if (this.dragData.draggingNow)
            {
                Vector3 delta = this.center - this.dragData.startPoint;
                float verticalOffset = delta.y;
                delta.y = 0f;

                if (delta.sqrMagnitude < Defaults.MinFlatOffsetStackingLogicStartsFrom * Defaults.MinFlatOffsetStackingLogicStartsFrom)
                    this.TranslateVertical(-verticalOffset);
            }

            this.dragData.draggingNow = false;

            SendDragFinishedToTrain();
        }
        /// <summary>
        /// Skips products without a scene instance, as EndTransformVisualSuppression also does.
        /// </summary>
        public void BeginTransformVisualSuppression(ProductController.TransformVisualSuppressionMode mode)
        {
            foreach (Product product in this.products)
            {
                if (product.SceneInstance != null)
                    product.SceneInstance.BeginTransformVisualSuppression(mode);
            }
        }
        public void EndTransformVisualSuppression()
        {
            foreach (Product product in this.products)
            {
                if (product.SceneInstance != null)
                    product.SceneInstance.EndTransformVisualSuppression();
            }
        }
        /// <summary>
        /// Unity's bool test skips destroyed instances. Only objects that carry a TrainController
        /// are notified.
        /// </summary>
        private void SendDragStartedToTrain()
        {
            foreach (var product in this.products)
            {
                if (product.SceneInstance)
                {
                    var train = product.SceneInstance.GetComponent<Train.TrainController>();
                    if (train)
                    {
                        train.DragStarted();
                    }
                }
            }
        }
        private void SendDragFinishedToTrain()
        {
            foreach (var product in this.products)
            {
                if (product.SceneInstance)
                {
                    var train = product.SceneInstance.GetComponent<Train.TrainController>();
                    if (train)
                    {
                        train.DragFinished();
                    }
                }
            }
        }

        /// <summary>
        /// For example, a center of (1,0,1) and a target of (3,0,1) give an offset of (2,0,0).
        /// </summary>
        public void SetPosition(Vector3 position) => this.Translate(position - this.center);
        public void TranslateVertical(float offset) => this.Translate(new Vector3(0, offset, 0));
        /// <summary>
        /// While dragging, the offset is added to currentPoint and then replaced by currentPoint
        /// minus center. Each step therefore aims at the drag target rather than stacking onto
        /// earlier clamp shifts.
        /// </summary>
        public void Translate(Vector3 offset)
        {
            if (this.dragData.draggingNow)
            {
                this.dragData.currentPoint += offset;
                // Only in play mode, the smaller of the x and z displacements is zeroed, y is
                // kept, and a tie zeroes x. For example, start (0,0,0) and currentPoint (3,0,1)
                // give delta (3,0,0).
                if(Application.isPlaying && Root.Root.InputManager.GetMode(Configuration.InputConfig.Mode.AxisRestrictedDrag).Value)
                {
                    Vector3 delta = this.dragData.currentPoint - this.dragData.startPoint;
                    float xAbsOffset = Mathf.Abs(delta.x);
                    float zAbsOffset = Mathf.Abs(delta.z);
                    if (xAbsOffset > zAbsOffset)
                        delta.z = 0;
                    else
                        delta.x = 0;

                    offset = this.dragData.startPoint + delta - this.center;
                }
                else
                    offset = this.dragData.currentPoint - this.center;
            }

            // Only a single-product group can be constrained. When it is, currentPoint moves to
            // the constrained spot.
            bool handledByOwnedAttachmentConstraint = TryConstrainSingleSmartClampOffset(ref offset);
            if (this.dragData.draggingNow && handledByOwnedAttachmentConstraint)
                this.dragData.currentPoint = this.center + offset;

            // The same set of group controllers goes to every ApplyOffset call and to the
            // connected translation, so those calls can tell group members apart.
            HashSet<ProductController> selectedProductControllers = BuildSelectedProductControllerSet();
            for (int i = 0; i < this.products.Count; i++)
                this.products[i].SceneInstance.ApplyOffset(offset, selectedProductControllers);

            // ApplyConnectedProductTranslation fills this set, and ApplySmartClamp then skips
            // clamps whose wall and roof owners moved in the same step.
            HashSet<ProductController> coherentlyMovedSmartClampProducts = new HashSet<ProductController>();
            SmartClampController.ApplyConnectedProductTranslation(selectedProductControllers, offset, coherentlyMovedSmartClampProducts);
            // Center and bounds must be current before clip-on and smart clamp run, because both
            // shift currentPoint by the change in center.
            this.Recalculate();
            this.ApplyClipOn(allowNewTargets: true);
            this.ApplySmartClamp(allowNewTargets: true, coherentlyMovedSmartClampProducts);
            // Replaces the shifts made inside the clip calls with the final center, so the next
            // step starts where the group actually ended up.
            if (this.dragData.draggingNow)
                this.dragData.currentPoint = this.center;
        }
        /// <summary>
        /// Using |= makes every product run its clip-on even after one has adjusted. The center and
        /// drag target are updated only when something moved.
        /// </summary>
        public bool ApplyClipOn(bool allowNewTargets)
        {
            bool anyAdjusted = false;
            Vector3 centerBeforeClip = this.center;

            for (int i = 0; i < this.products.Count; i++)
            {
                if (this.products[i] != null && this.products[i].SceneInstance != null)
                    anyAdjusted |= this.products[i].SceneInstance.ApplyClipOn(allowNewTargets);
            }

            if (anyAdjusted)
            {
                this.Recalculate();

                if (this.dragData.draggingNow)
                    this.dragData.currentPoint += this.center - centerBeforeClip;
            }

            return anyAdjusted;
        }

        public bool ApplySmartClamp(bool allowNewTargets)
            => this.ApplySmartClamp(allowNewTargets, null);

        private bool ApplySmartClamp(bool allowNewTargets, HashSet<ProductController> coherentlyMovedSmartClampProducts)
        {
            bool anyAdjusted = false;
            Vector3 centerBeforeClip = this.center;

            for (int i = 0; i < this.products.Count; i++)
            {
                if (this.products[i] != null && this.products[i].SceneInstance != null &&
                    !ShouldSkipSmartClampReconciliation(this.products[i].SceneInstance, coherentlyMovedSmartClampProducts))
                {
                    anyAdjusted |= this.products[i].SceneInstance.ApplySmartClamp(allowNewTargets);
                }
            }

            if (anyAdjusted)
            {
                this.Recalculate();

                if (this.dragData.draggingNow)
                    this.dragData.currentPoint += this.center - centerBeforeClip;
            }

            return anyAdjusted;
        }

        /// <summary>
        /// True only if the product is in the set and its wall-surface owner is too. A roof
        /// surface, if present, must also have its owner in the set. Any missing piece means the
        /// clamp is reconciled as usual.
        /// </summary>
        private static bool ShouldSkipSmartClampReconciliation(ProductController product, HashSet<ProductController> coherentlyMovedSmartClampProducts)
        {
            if (product == null || coherentlyMovedSmartClampProducts == null || !coherentlyMovedSmartClampProducts.Contains(product))
                return false;

            SmartClampController controller = product.GetComponent<SmartClampController>();
            if (controller == null || controller.WallSurface == null)
                return false;

            ProductController wallOwner = controller.WallSurface.OwnerProductController;
            if (wallOwner == null || !coherentlyMovedSmartClampProducts.Contains(wallOwner))
                return false;

            if (controller.RoofSurface == null)
                return true;

            ProductController roofOwner = controller.RoofSurface.OwnerProductController;
            return roofOwner != null && coherentlyMovedSmartClampProducts.Contains(roofOwner);
        }

        /// <summary>
        /// Needs exactly one product with a scene instance. Otherwise it returns false and leaves
        /// offset unchanged. A smart clamp product never falls back to the wall-only check when its
        /// own constraint fails.
        /// </summary>
        private bool TryConstrainSingleSmartClampOffset(ref Vector3 offset)
        {
            if (this.products.Count != 1 || this.products[0] == null || this.products[0].SceneInstance == null)
                return false;

            ProductController draggedProductController = this.products[0].SceneInstance;
            if (draggedProductController.HasSmartClampOption)
            {
                if (draggedProductController.TryConstrainSmartClampMoveOffset(offset, out Vector3 constrainedOffset) == false)
                    return false;

                offset = constrainedOffset;
                return true;
            }

            if (SmartClampController.TryConstrainWallOnlySelectedProductMoveOffset(draggedProductController, offset, out Vector3 wallOnlyConstrainedOffset) == false)
                return false;

            offset = wallOnlyConstrainedOffset;
            return true;
        }

        /// <summary>
        /// Sets an absolute yaw without snapping. Rotate adds to the yaw and snaps only for a
        /// single product.
        /// </summary>
        public void SetRotation(float angle)
        {
            this.rotationAroundY = angle;
            this.ApplyRotation(false);
        }
        public void Rotate(float angle)
        {
            this.rotationAroundY += angle;
            this.ApplyRotation(this.products.Count == 1);
        }
        /// <summary>
        /// A single smart clamp product ignores the requested yaw. It is re-clamped, and the group
        /// yaw is read back from its result.
        /// </summary>
        private void ApplyRotation(bool rotationSnapping)
        {
            if(this.products.Count == 1 && this.products[0] != null && this.products[0].SceneInstance != null && this.products[0].SceneInstance.HasSmartClampOption)
            {
                ProductController pc = this.products[0].SceneInstance;
                pc.ApplySmartClamp(false);
                rotationAroundY = pc.transform.rotation.ToYRotation();
                return;
            }

            HashSet<ProductController> selectedProductControllers = BuildSelectedProductControllerSet();
            // The first product without the smart clamp option is the source. Its yaw before and
            // after shows the real turn, which snapping may change.
            ProductController rotationSource = null;
            float previousSourceYaw = 0f;
            for (int i = 0; i < this.products.Count; i++)
            {
                if (this.products[i] != null && this.products[i].SceneInstance != null && !this.products[i].SceneInstance.HasSmartClampOption)
                {
                    rotationSource = this.products[i].SceneInstance;
                    previousSourceYaw = rotationSource.transform.rotation.ToYRotation();
                    break;
                }
            }

            for (int i = 0; i < this.products.Count; i++)
            {
                if (this.products[i] != null && this.products[i].SceneInstance != null)
                    this.products[i].SceneInstance.ApplyRotation(this.rotationAroundY + this.rotationOffsets[i], this.center, rotationSnapping, selectedProductControllers);
            }

            if (rotationSource != null)
            {
                // DeltaAngle gives the shortest signed turn, so 350 to 10 gives 20. Center and
                // bounds are rebuilt only if a connected product moved.
                float sourceDeltaYaw = Mathf.DeltaAngle(previousSourceYaw, rotationSource.transform.rotation.ToYRotation());
                if (SmartClampController.ApplyConnectedProductRotation(selectedProductControllers, this.center, sourceDeltaYaw))
                    this.Recalculate();
            }

            // Re-clamps without new targets, so clamps may adjust but not attach anywhere new.
            ApplySmartClamp(false);
        }

        private HashSet<ProductController> BuildSelectedProductControllerSet()
        {
            HashSet<ProductController> selectedProductControllers = new HashSet<ProductController>();
            for (int i = 0; i < this.products.Count; i++)
            {
                if (this.products[i] != null && this.products[i].SceneInstance != null)
                    selectedProductControllers.Add(this.products[i].SceneInstance);
            }

            return selectedProductControllers;
        }

        /// <summary>
        /// Every sizer and partial sizer option receives the delta and jointPoint. Afterwards
        /// center and bounds are rebuilt, but clip-on and smart clamp are not run.
        /// </summary>
        public void Scale(Vector3 absoluteScaleDelta, Vector3? jointPoint)
        {
            for (int i = 0; i < this.products.Count; i++)
            {
                List<ProductControllerOptionBase> options = this.products[i].SceneInstance.AllOptions;
                for (int e = 0; e < options.Count; e++)
                {
                    if (options[e] is ProductControllerOptionSizer)
                        (options[e] as ProductControllerOptionSizer).ApplyDeltaScale(absoluteScaleDelta, jointPoint);

                    if (options[e] is ProductControllerOptionPartialSizer)
                        (options[e] as ProductControllerOptionPartialSizer).ApplyDeltaScale(absoluteScaleDelta, jointPoint);
                }
            }

            this.Recalculate();
        }

        public void CreateSelectionBox()
        {
            foreach (var product in this.products)
                product.SceneInstance.CreateSelectionBox();
        }
        public void HideSelectionBox()
        {
            foreach (var product in this.products)
                product.SceneInstance.HideSelectionBox();
        }
        /// <summary>
        /// Skipped for a single smart clamp product. Otherwise the ring sits on the first product
        /// and is centered on the group center.
        /// </summary>
        public void CreateRotationRing(RotationRing rotationRingPrefab)
        {
            if(this.products.Count == 1 && this.products[0] != null && this.products[0].SceneInstance != null && this.products[0].SceneInstance.HasSmartClampOption)
                return;

            this.products[0].SceneInstance.CreateRotationRing(rotationRingPrefab, this.center);
        }
        public void DestroyRotationRing()
        {
            for (int i = 0; i < this.products.Count; i++)
                this.products[i].SceneInstance.DestroyRotationRing();
        }
        /// <summary>
        /// Scale and move handles are created only on the first product, while the Destroy methods
        /// visit every product.
        /// </summary>
        public void CreateScaleHandlers(ScaleHandler scaleHandlerPrefab)
        {
            this.products[0].SceneInstance.CreateScaleHandlers(scaleHandlerPrefab);
        }
        public void DestroyScaleHandler()
        {
            for (int i = 0; i < this.products.Count; i++)
                this.products[i].SceneInstance.DestroyScaleHandlers();
        }
        public void CreateMoveHandlers(MoveHandler moveHandlerPrefab)
        {
            this.products[0].SceneInstance.CreateMoveHandlers(moveHandlerPrefab);
        }
        public void DestroyMoveHandler()
        {
            for (int i = 0; i < this.products.Count; i++)
                this.products[i].SceneInstance.DestroyMoveHandlers();
        }

        public List<ProductData> GetProductsData() => this.products.ConvertAll(x => x.GetProductdData());

        /// <summary>
        /// Returns 0 if any product has a roof surface or none jumps on things. Otherwise each grid
        /// point casts a sphere down from StackingMaxHeight. Hits on rings, handlers, the group's
        /// own products and products that don't accept stacking are ignored.
        /// </summary>
        public float CheckUnoccupiedSpaceBeneathMe()
        {
            if (ContainsSmartClampRoofProduct())
                return 0;

            bool doIJumpOnThings = false;
            for (int i = 0; i < this.products.Count; i++)
            {
                if (this.products[i].SceneInstance.DoIJumpOnThings)
                {
                    doIJumpOnThings = true;
                    break;
                }
            }

            if (doIJumpOnThings == false)
                return 0;

            float height = float.MaxValue;

            for (int i = 0; i < this.raycastGrid.Count; i++)
            {
                Vector3 p = this.products[0].SceneInstance.transform.TransformPoint(this.raycastGrid[i]);
                RaycastHit[] hits = Physics.SphereCastAll(new Ray(new Vector3(p.x, Defaults.StackingMaxHeight, p.z), Vector3.down), Defaults.StackDetectGridCellSize * 0.5f, Defaults.StackingMaxHeight);

                for (int e = 0; e < hits.Length; e++)
                {
                    RotationRing hittedRotationRing = hits[e].transform.GetComponentInParent<RotationRing>();
                    ScaleHandler hittedScaleHandler = hits[e].transform.GetComponentInParent<ScaleHandler>();

                    if (hittedRotationRing == false && hittedScaleHandler == false)
                    {
                        ProductController hittedController = hits[e].transform.GetComponentInParent<ProductController>();

                        if (hittedController && !this.products.Exists(p => p.SceneInstance == hittedController) && hittedController.AreThingsJumpOnMe)
                            height = Mathf.Min(height, p.y - hits[e].point.y);
                    }
                }
            }

            // Also caps the result at each jumping product's own y. Because at least one product
            // jumps here, float.MaxValue never reaches the return.
            for (int i = 0; i < this.products.Count; i++)
            {
                if (this.products[i].SceneInstance.DoIJumpOnThings)
                    height = Mathf.Min(height, this.products[i].SceneInstance.transform.position.y);
            }

            return height;
        }

        private bool ContainsSmartClampRoofProduct()
        {
            for (int i = 0; i < this.products.Count; i++)
            {
                ProductController controller = this.products[i].SceneInstance;
                if (controller == null)
                    continue;

                // Passing true includes inactive children, so a disabled roof surface still
                // counts.
                SmartClampSurfaceMetadata[] surfaceMetadata = controller.GetComponentsInChildren<SmartClampSurfaceMetadata>(true);
                for (int s = 0; s < surfaceMetadata.Length; s++)
                {
                    if (surfaceMetadata[s] != null && surfaceMetadata[s].role == SmartClampSurfaceRole.Roof)
                        return true;
                }
            }

            return false;
        }
        /// <summary>
        /// xc and zc are half-counts. With a cell size of 0.25 and bounds 1.0 wide, x runs from -4
        /// to 4, sampling offsets from -1 to 1. The Defaults cap limits the count.
        /// </summary>
        public void PrepareRaycastGrid()
        {
            this.Recalculate();
            this.raycastGrid = new List<Vector3>();

            int xc = Mathf.Min(Mathf.FloorToInt(bounds.size.x / Defaults.StackDetectGridCellSize), Defaults.MaxStackDetectGridSize);
            int zc = Mathf.Min(Mathf.FloorToInt(bounds.size.z / Defaults.StackDetectGridCellSize), Defaults.MaxStackDetectGridSize);
            for (float x = -xc; x <= xc; x++)
                for (float z = -zc; z <= zc; z++)
                {
                    if (CheckGridPoint(x * Defaults.StackDetectGridCellSize, z * Defaults.StackDetectGridCellSize, out Vector3 localBottomEdge))
                        this.raycastGrid.Add(localBottomEdge);
                }

            // A lone stacking product with no sample points means no upward cast hit its own
            // collider.
            if(this.raycastGrid.Count == 0 && this.products.Count == 1 &&  this.products[0].SceneInstance.DoIJumpOnThings)
            {
                Debug.LogError($"Product [{products[0].BasePrefab.GetComponent<ProductController>().ID}] ({products[0].BasePrefab.name}) error: product's root pivot coordinate is outside of it's collider");
            }
        }
        /// <summary>
        /// Casts upward from y -1 and keeps the nearest qualifying hit on a group product, which is
        /// its lowest surface there. Returns false and a zero vector when nothing qualifies.
        /// </summary>
        private bool CheckGridPoint(float x, float z, out Vector3 localBottomEdge)
        {
            RaycastHit[] hits = Physics.SphereCastAll(new Ray(new Vector3(this.center.x + x, -1f, this.center.z + z), Vector3.up), Defaults.StackDetectGridCellSize * 0.5f, float.MaxValue);
            RaycastHit? closestHit = null;
            for (int i = 0; i < hits.Length; i++)
            {
                RotationRing hittedRotationRing = hits[i].transform.GetComponentInParent<RotationRing>();
                ScaleHandler hittedScaleHandler = hits[i].transform.GetComponentInParent<ScaleHandler>();

                if (hittedRotationRing == false && hittedScaleHandler == false)
                {
                    ProductController hittedProductController = hits[i].transform.GetComponentInParent<ProductController>();

                    if (hittedProductController && this.products.Exists(p => p.SceneInstance == hittedProductController) && hittedProductController.DoIJumpOnThings)
                    {
                        if (closestHit == null || closestHit.Value.distance > hits[i].distance)
                            closestHit = hits[i];
                    }
                }
            }

            if (closestHit != null)
            {
                localBottomEdge = this.products[0].SceneInstance.transform.InverseTransformPoint(closestHit.Value.point);
                return true;
            }
            else
            {
                localBottomEdge = Vector3.zero;
                return false;
            }
        }

        /// <summary>
        /// Rotation offsets depend only on rotationAroundY, not on the center or bounds.
        /// </summary>
        private void Recalculate()
        {
            this.RecalculateCenter();
            this.RecalculateBounds();
            this.RecalculateRotationOffsets();
        }
        /// <summary>
        /// For example, centers (0,0,0) and (2,0,4) average to (1,0,2).
        /// </summary>
        private void RecalculateCenter()
        {
            this.center = Vector3.zero;
            for (int i = 0; i < this.products.Count; i++)
                this.center += this.products[i].SceneInstance.GetCenter();
            this.center /= this.products.Count;
        }
        /// <summary>
        /// Bounds is a struct, so it is copied out of the nullable, grown and stored back. Calling
        /// Encapsulate on bounds.Value would change only a temporary copy.
        /// </summary>
        private void RecalculateBounds()
        {
            Bounds? bounds = null;
            for (int i = 0; i < this.products.Count; i++)
            {
                if (bounds != null)
                {
                    Bounds encapsulated = bounds.Value;
                    encapsulated.Encapsulate(this.products[i].SceneInstance.ColliderBounds);
                    bounds = encapsulated;
                }
                else
                    bounds = this.products[i].SceneInstance.ColliderBounds;
            }

            this.bounds = bounds.Value;
        }
        /// <summary>
        /// For example, a group yaw of 30 and a product yaw of 75 store 45. Any list change needs
        /// Recalculate before ApplyRotation reads these.
        /// </summary>
        private void RecalculateRotationOffsets()
        {
            this.rotationOffsets = new Dictionary<int, float>();
            for (int i = 0; i < this.products.Count; i++)
                this.rotationOffsets.Add(i, this.products[i].SceneInstance.transform.rotation.ToYRotation() - this.rotationAroundY);
        }

        /// <summary>
        /// Removes suppression, the selection box and every kind of handle from all products.
        /// </summary>
        internal void Die()
        {
            this.EndTransformVisualSuppression();
            this.HideSelectionBox();
            this.DestroyScaleHandler();
            this.DestroyRotationRing();
            this.DestroyMoveHandler();
        }

        /// <summary>
        /// Fewer than two products always count as one group. Otherwise every groupId must match
        /// the first product's.
        /// </summary>
        internal bool ProdctsBelongsToSingleGroup()
        {
            if (this.products.Count < 2)
                return true;
            int groupId = this.products[0].groupId;
            foreach (var item in this.products)
            {
                if (groupId != item.groupId)
                    return false;
            }
            return true;
        }
    }
}
