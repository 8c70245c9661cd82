/*
 * Builds and keeps a move handle that is parented under a product's movable transform. The handle
 * is placed on one face of the product's bounds and points outward along that face's direction.
 * Its local scale is kept as the inverse of the parent's scale, so it keeps its own size while the
 * product is scaled, as long as the owner reports every scale change.
 */
using UnityEngine;

namespace IxvoNo.SceneControllers
{
    public class MoveHandler : MonoBehaviour
    {
        public static MoveHandler Initialize(MoveHandler handlerPrefab, ProductController owner, Transform movableTransform,
                                                         Bounds movableObjectBounds, Vector3 handlerPosition)
        {
            var moveHandler = Instantiate<MoveHandler>(handlerPrefab);
            moveHandler.transform.SetParent(movableTransform);
            moveHandler.Owner = owner;
            // A handle counts as vertical when the y part of its direction is larger than 0.5, as
            // with (0, 1, 0) or (0, -1, 0).
            moveHandler.IsVerticalMover = Mathf.Abs(handlerPosition.y) > 0.5f;

            //finalize transforms
            moveHandler.transform.localRotation = Quaternion.LookRotation(handlerPosition);
            // handlerPosition is multiplied component by component with the extents. For example,
            // (0, 1, 0) puts the handle at the centre of the top face of the bounds, and (1, 0, 0)
            // puts it at the centre of the +x face.
            moveHandler.transform.localPosition = movableObjectBounds.center + Vector3.Scale(movableObjectBounds.extents, handlerPosition);
            Vector3 localScale = movableTransform.localScale;
            moveHandler.transform.localScale = new Vector3(1 / localScale.x, 1 / localScale.y, 1 / localScale.z); //reverting the scale on this transform, so we can exit the editor with the correct size.

            return moveHandler;
        }

        public ProductController Owner { get; private set; }
        public Vector3 ForwardDirection { get { return transform.forward; } }
        public bool IsVerticalMover { get; private set; }

        public void ProductScaleChanged(Vector3 newScale)
        {
            // The inverse is taken from the scale passed in rather than read from the parent, so
            // the caller must pass the product's current local scale.
            transform.localScale = new Vector3(1 / newScale.x, 1 / newScale.y, 1 / newScale.z);
        }

        public void Destroy()
        {
            Destroy(gameObject);
        }
    }
}
