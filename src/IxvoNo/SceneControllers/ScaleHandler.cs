/*
 * Creates a scaling handle parented to a product's scalable transform and places it on a face of
 * the owner's local bounds. It keeps a constant visible size by cancelling the parent's scale. It
 * stores its direction and can be linked to the handle on the opposite side.
 */
using UnityEngine;
using IxvoNo.Data.Enums;

namespace IxvoNo.SceneControllers
{
	public class ScaleHandler : MonoBehaviour
	{
		private ScaleHandler oppositeHandler;
		private Vector3 scaleForward;

		public static ScaleHandler Initialize(ScaleHandler handlerPrefab, ProductController owner, Transform scalableTransform, Vector3 handlerPosition)
		{
			var handler = Instantiate(handlerPrefab);

			handler.transform.SetParent(scalableTransform);
			handler.Owner = owner;
			// handlerPosition serves as both direction and bounds offset; (1,0,0) puts the handle
			// at the centre of the +X face.
			handler.scaleForward = handlerPosition;
			handler.transform.localRotation = Quaternion.identity;

			handler.transform.localPosition = owner.LocalBounds.center + Vector3.Scale(owner.LocalBounds.extents, handlerPosition);

			var parentScale = scalableTransform.localScale;
			// The inverse parent scale cancels the inherited scale, and ProductScaleChanged must
			// get each new scale to keep that true.
			handler.transform.localScale = new Vector3(1 / parentScale.x, 1 / parentScale.y, 1 / parentScale.z);

			return handler;
		}

		public ProductController Owner { get; private set; }

		public void SetOppositeHandler(ScaleHandler handler)
		{
			oppositeHandler = handler;
		}

		public void ProductScaleChanged(Vector3 newScale)
		{
			transform.localScale = new Vector3(1 / newScale.x, 1 / newScale.y, 1 / newScale.z);
		}

		public Vector3 GetOppositeHandlerPosition()
		{
			// Requires SetOppositeHandler to have been called first.
			return oppositeHandler.transform.position;
		}

		public Vector3 GetForwardDirection()
		{
			// Converts the stored local direction to world space through this handle's own
			// transform.
			return transform.TransformDirection(scaleForward);
		}

		public Vector3 Axis => new Vector3(Mathf.Abs(scaleForward.x), Mathf.Abs(scaleForward.y), Mathf.Abs(scaleForward.z));
		/// <summary>
		/// True for handles pointing along Y, such as (0,1,0) or (0,-1,0).
		/// </summary>
		public bool IsVerticalScaler => Axis.y > 0.5f;


		public void Destroy()
		{
			Destroy(gameObject);
		}
	}
}
