using System;
using UnityEngine;

namespace IxvoNo.Configuration
{
	/// <summary>
	/// Values come from the asset; Unity keeps saved values over these initializers, so editing a
	/// default here changes only newly created assets.
	/// </summary>
	[Serializable]
	public class CameraConfig : ScriptableObject
	{
		public float angleXMin = -5;
		public float angleXMax = 80f;
		public float sceneMargin = 0.5f;
		public float farClipPlane = 250;
		public float distanceDefault = 6f;
		/// <summary>
		/// Kept below distanceDefault (2.6 vs 6) so the starting view can still zoom in.
		/// </summary>
		public float distanceMin = 2.6f; //zoom in
		public float defaultFOV = 60f;
		public float targetAspectRatio = 1.636f;

		public float deltaHeightDownMaxFromFocusCenter = 0.5f;// how much camera Y position can shift down from focusCenter.y. more height - more top area
		public float transition2d3dDuration = 0.33f;
		public float cameraAngleXForTransition2D = 90f;
		public float cameraAngleYForTransition2D = 180f;
		public float cameraAngleXForTransition3D = 20;
		public float cameraAngleYForTransition3D = 160f;//close to 2d mode
		public float minProductHeightToView = 3.0f;// in meters
		public float rotationCenterHeight = 1f;// in meters
		public float autoRotationSpeed = 150f;
		public float changePositionSpeed = 8.5f;
		public float panWithPointerSensitivity = 3f;
		public float panWithKeyboardMaxSpeed = 300f;
		public float zoomWithKeyboardSpeed = 0.01f;
		public float mouseRotateSensitivity = 1f;
		public float screenFocusCenterChangeSpeed = 0.3f;
	}
}
