using UnityEngine;

namespace IxvoNo.SceneControllers.SmartClamps
{
	/// <summary>
	/// A candidate contact pose resolved from a local clamp surface.
	/// </summary>
	[System.Serializable]
	public struct SmartClampPose
	{
		/// <summary>
		/// Compare sqrDistance against squared limits: a distance cap of 0.5 means testing
		/// sqrDistance &lt;= 0.25. Serializable, so Unity can show poses in the inspector.
		/// </summary>
		public SmartClampSurfaceMetadata surface;

		/// <summary>
		/// Closest point on the source surface.
		/// </summary>
		public Vector3 edgePoint;

		/// <summary>
		/// Tangent on the local surface.
		/// </summary>
		public Vector3 edgeDirection;

		/// <summary>
		/// Outward normal on the local surface.
		/// </summary>
		public Vector3 outwardNormal;

		/// <summary>
		/// Up vector relative to the surface.
		/// </summary>
		public Vector3 up;

		/// <summary>
		/// Normalized position in [0..1].
		/// </summary>
		public float normalizedPosition;

		/// <summary>
		/// Squared distance to the projected candidate point.
		/// </summary>
		public float sqrDistance;
	}
}
