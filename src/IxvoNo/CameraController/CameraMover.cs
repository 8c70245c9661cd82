using System;
using IxvoNo.Common.StatefulEvent;
using IxvoNo.Configuration;
using IxvoNo.DTS.Enums;
using IxvoNo.Interfaces;
using IxvoNo.Interfaces.Products;
using UnityEngine;

namespace IxvoNo.CameraController
{
	/// <summary>
	/// Moves the scene camera around a focus point: it orbits (yaw and pitch), pans the focus over the ground and zooms
	/// the distance, from the keyboard axes (the Shift mode pans) and from pointer drags. The 2D view looks straight down
	/// orthographically, the 3D view in perspective. Each frame the camera takes the mover's pose, unless the mover is
	/// paused (an external render job places the camera itself); when the pause ends the user's pose comes back.
	/// </summary>
	public class CameraMover : MonoBehaviour, ICameraMover
	{
		private readonly StatefulEventInt<DocumentViewMode> documentViewMode = StatefulEventInt.CreateEnum(DTS.Enums.DocumentViewMode.Model3d);
		private readonly StatefulEventInt<bool> stickToSelectionMode = StatefulEventInt.Create(false);

		private IInputManager inputManager;
		private CameraConfig config;
		private IStatefulEvent<Vector3> documentDimensions;
		private Camera sceneCamera;
		private bool paused;

		private Vector3 focusCenter;
		private float angleX;
		private float angleY;
		private float distance;
		private Vector2 screenCenterOffset;
		private IProductsSelection stuckSelection;
		private Vector3 stuckOffset;

		public IStatefulEvent<DocumentViewMode> DocumentViewMode => documentViewMode;
		public IStatefulEvent<bool> StickToSelectionMode => stickToSelectionMode;

		public void Init(IInputManager inputManager, CameraConfig cameraConfig, IStatefulEvent<Vector3> documentDimensions)
		{
			this.inputManager = inputManager;
			config = cameraConfig;
			this.documentDimensions = documentDimensions;
			sceneCamera = GetComponent<Camera>();
			// Any change of the document size refits the view: it unsticks from the selection and
			// returns to the 3D view.
			documentDimensions.OnValueChanged += _ => ResetCamera();
			ResetCamera();
		}

		public void SetPause(bool pause)
		{
			paused = pause;
			// ApplyPose does nothing while paused, so the user's pose is put back here.
			if (!pause) ApplyPose();
		}

		private void Update()
		{
			if (config == null || paused) return;
			float dt = Time.deltaTime;
			float x = inputManager.GetAxis(InputConfig.Axis.AxisX).Value;
			float y = inputManager.GetAxis(InputConfig.Axis.AxisY).Value;
			float z = inputManager.GetAxis(InputConfig.Axis.AxisZ).Value;
			if (inputManager.GetMode(InputConfig.Mode.Shift).Value)
				focusCenter += ScreenOffsetToGroundOffset(new Vector2(x, y) * (config.panWithKeyboardMaxSpeed * dt));
			else
				Rotate(x * config.autoRotationSpeed * dt, y * config.autoRotationSpeed * dt);
			// The factor applies once per frame and is not scaled by time: z = 1 with a speed of
			// 0.05 shrinks the distance by 5% each frame.
			if (z != 0) MakeDeltaZoom(1f - z * config.zoomWithKeyboardSpeed);
			// While stuck, the focus follows the selection at the offset taken when sticking,
			// which overwrites any keyboard pan made this frame.
			if (stuckSelection != null) focusCenter = stuckSelection.GetCenter() + stuckOffset;
			ApplyPose();
		}

		public Vector3 GetCurrentPosition() => transform.position;

		public Vector3 GetGroundForward() => Quaternion.Euler(0, angleY, 0) * Vector3.forward;

		public Vector3 GetGroundRight() => Quaternion.Euler(0, angleY, 0) * Vector3.right;

		/// <summary>The ground distance that a pointer movement covers at the focus point.</summary>
		public Vector3 ScreenOffsetToGroundOffset(Vector2 screenOffset)
		{
			// Example: 10 world units visible over 1000 pixels give 0.01 units per pixel.
			float worldPerPixel = VisibleHeightAtFocus() / Screen.height;
			return (GetGroundRight() * screenOffset.x + GetGroundForward() * screenOffset.y) * worldPerPixel;
		}

		/// <summary>The distance from which an area of the given size fills the view, with the scene margin.</summary>
		public float GetBestViewDistance(float viewArea)
		{
			float halfFov = config.defaultFOV * 0.5f * Mathf.Deg2Rad;
			// Example: a 60° FOV (tan 30° ≈ 0.577) with area 4 and margin 1 gives (2 + 1) / 0.577
			// ≈ 5.2.
			return Mathf.Max(config.distanceMin, (viewArea * 0.5f + config.sceneMargin) / Mathf.Tan(halfFov));
		}

		public void SetScreenCenterOffset(Vector2 offset)
		{
			screenCenterOffset = offset;
			ApplyPose();
		}

		/// <summary>Multiplies the distance: below 1 zooms in, above 1 out.</summary>
		public void MakeDeltaZoom(float delta)
		{
			// A zero or negative factor ends at distanceMin, and the upper bound is half the far
			// clip plane.
			distance = Mathf.Clamp(distance * delta, config.distanceMin, config.farClipPlane * 0.5f);
			ApplyPose();
		}

		/// <summary>A pointer drag: turns the view, or pans it when asked or in the Shift mode.</summary>
		public void RotateOrPan(Vector2 deltaPixels, bool forcePan)
		{
			// A pointer pan subtracts so that the ground follows the drag, while the keyboard pan
			// adds.
			if (forcePan || inputManager.GetMode(InputConfig.Mode.Shift).Value)
				focusCenter -= ScreenOffsetToGroundOffset(deltaPixels * config.panWithPointerSensitivity);
			else
			{
				// A drag over the full screen height turns 180° times the sensitivity.
				float degreesPerPixel = config.mouseRotateSensitivity * 180f / Screen.height;
				Rotate(deltaPixels.x * degreesPerPixel, -deltaPixels.y * degreesPerPixel);
			}
			ApplyPose();
		}

		public void SwitchToNewView(DocumentViewMode newViewMode)
		{
			if (newViewMode == DTS.Enums.DocumentViewMode.Model2d)
				(angleX, angleY) = (config.cameraAngleXForTransition2D, config.cameraAngleYForTransition2D);
			else
				(angleX, angleY) = (config.cameraAngleXForTransition3D, config.cameraAngleYForTransition3D);
			// The mode is set before the pose so that the projection and the visible height use
			// the new mode.
			documentViewMode.Set(newViewMode);
			ApplyPose();
		}

		public void StickToSelection(IProductsSelection selection, Vector3 rotationCenter, Quaternion rotation)
		{
			stuckSelection = selection;
			stuckOffset = selection != null ? rotationCenter - selection.GetCenter() : Vector3.zero; // the floor's artboard sticks to no selection
			focusCenter = rotationCenter;
			// Only the yaw is taken from the rotation, and the pitch stays as it is.
			angleY = rotation.eulerAngles.y;
			stickToSelectionMode.Set(true);
			ApplyPose();
		}

		public void StickToSelection(IProductsSelection selection) =>
			StickToSelection(selection, selection.GetCenter(), Quaternion.Euler(0, angleY, 0));

		public void FocusOn(IProductsSelection selection)
		{
			var size = selection.GetBounds().size;
			focusCenter = selection.GetBoundsCenter();
			distance = GetBestViewDistance(Mathf.Max(size.x, Mathf.Max(size.y, size.z)));
			ApplyPose();
		}

		public void UnstickFromSelection()
		{
			stuckSelection = null;
			stickToSelectionMode.Set(false);
		}

		/// <summary>The 3D view of the whole document from its default angle.</summary>
		public void ResetCamera()
		{
			var dimensions = documentDimensions.Value;
			focusCenter = new Vector3(0, config.rotationCenterHeight, 0);
			// Only the ground footprint (x and z) counts, and the distance is never below
			// distanceDefault.
			distance = Mathf.Max(config.distanceDefault, GetBestViewDistance(Mathf.Max(dimensions.x, dimensions.z)));
			screenCenterOffset = Vector2.zero;
			UnstickFromSelection();
			SwitchToNewView(DTS.Enums.DocumentViewMode.Model3d);
		}

		private void Rotate(float yawDegrees, float pitchDegrees)
		{
			// The remainder keeps the sign, so the yaw stays within (-360, 360).
			angleY = (angleY + yawDegrees) % 360f;
			// Pitch changes only in 3D, so the 2D view keeps its transition angle.
			if (documentViewMode.Value == DTS.Enums.DocumentViewMode.Model3d)
				angleX = Mathf.Clamp(angleX + pitchDegrees, config.angleXMin, config.angleXMax);
		}

		private float VisibleHeightAtFocus() => documentViewMode.Value == DTS.Enums.DocumentViewMode.Model2d
			? 2f * OrthographicSize()
			: 2f * distance * Mathf.Tan(config.defaultFOV * 0.5f * Mathf.Deg2Rad);

		/// <summary>
		/// The orthographic half-height equals half of what the perspective view shows at the
		/// distance, so both modes frame the same area.
		/// </summary>
		private float OrthographicSize() => distance * Mathf.Tan(config.defaultFOV * 0.5f * Mathf.Deg2Rad);

		/// <summary>The camera behind the focus point at the distance, turned by the angles, shifted by the screen center offset.</summary>
		private void ApplyPose()
		{
			if (config == null || paused) return;
			var rotation = Quaternion.Euler(angleX, angleY, 0);
			float worldPerPixel = VisibleHeightAtFocus() / Screen.height;
			// The offset is in pixels. Moving the camera back by half of it shows the focus half
			// the offset from the center, so x = 200 puts it 100 pixels to the right.
			var offset = (rotation * Vector3.right * screenCenterOffset.x + rotation * Vector3.up * screenCenterOffset.y) * (-0.5f * worldPerPixel);
			transform.rotation = rotation;
			transform.position = focusCenter + offset + rotation * new Vector3(0, 0, -distance);
			if (sceneCamera == null) return;
			sceneCamera.orthographic = documentViewMode.Value == DTS.Enums.DocumentViewMode.Model2d;
			sceneCamera.orthographicSize = OrthographicSize();
			sceneCamera.fieldOfView = config.defaultFOV;
		}
	}
}
