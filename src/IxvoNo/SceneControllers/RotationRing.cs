/*
 * Spawns a ring above a product, remembers its owning ProductController, and turns it about the
 * world vertical axis.
 */
using UnityEngine;
using IxvoNo.Data.Enums;

namespace IxvoNo.SceneControllers
{
	public class RotationRing : MonoBehaviour
	{
		public static RotationRing Initialize(RotationRing ringPrefab, ProductController owner, Vector3 productCenter, float productHeight)
		{
			var ring = Instantiate(ringPrefab);

			// Placed productHeight plus 0.2 units above productCenter.
			ring.transform.position = productCenter + Vector3.up * (productHeight + .2f);
			ring.Owner = owner;

			return ring;
		}

		public ProductController Owner { get; private set; }

		public void Destroy()
		{
			Destroy(gameObject);
		}

		/// <summary>
		/// Sets an absolute world rotation in degrees, replacing any earlier one.
		/// </summary>
		public void SetRotation(float rotationAroundY)
		{
			transform.rotation = Quaternion.AngleAxis(rotationAroundY, Vector3.up);
		}
	}
}
