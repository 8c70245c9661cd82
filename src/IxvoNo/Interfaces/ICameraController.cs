/*
 * Declares the camera contracts. ICameraController owns the scene camera, converts between world
 * and screen points, and produces images either locally or through an external renderer.
 * ICameraMover exposes the view state and the navigation calls that move that camera. Init
 * receives the configs, data access, input manager and opened document the controller works with.
 */
using System;
using IxvoNo.Common;
using IxvoNo.Common.Promises;
using IxvoNo.Common.StatefulEvent;
using IxvoNo.Configuration;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using IxvoNo.Interfaces.Products;
using UnityEngine;

namespace IxvoNo.Interfaces {

	public interface ICameraController {

		event Action<CameraShotType> OnCameraShotPrepare;
		event Action OnCameraShotCompleted;

		ICameraMover Mover { get; }
		IStatefulEvent<int> SecondsLeftToCompleteLastJob { get; }
		Camera SceneCamera { get; }
		void Init (GlobalConfig globalConfig, ClientConfig clientConfig, IData data, IInputManager inputManager, IOpenedDocument openedDocument);

		Vector2Int GetScreenshotResolution ();
		bool WorldPointWithinCameraView (Vector3 worldPoint);
		bool Raycast (Vector2 screenPos, out RaycastHit hitInfo);
		Vector2 WorldPointToScreen (Vector3 worldPos, Vector2 worldOffsetInCameraSpace, Vector2 screenOffset);
		void AttachCameraToCanvas (Canvas canvas);

		/// <summary>
		/// Returns the image asynchronously as a FileWrapper promise, with a flag that can force
		/// PNG output.
		/// </summary>
		IPromise<FileWrapper> GetImage (string fileName, CameraShotSettings settings, bool forcePngFormat);
		/// <summary>
		/// Consumes the ExternalRendererData that GetExternalRendererData builds. It reports job
		/// progress as strings through jobProgressCallback.
		/// </summary>
		IPromise<FileWrapper> GetFile (ExternalRendererData settings, Action<string> jobProgressCallback);
		ExternalRendererData GetExternalRendererData (Guid teamLogoId, Guid documentRevisionId, ExternalRendererJobType externalRendererJobType);

	}

	/// <summary>
	/// View mode and the stick-to-selection flag are stateful events. StickToSelection has two
	/// overloads, one of which also takes an explicit rotation center and rotation.
	/// </summary>
	public interface ICameraMover {

		IStatefulEvent<DocumentViewMode> DocumentViewMode { get; }
		IStatefulEvent<bool> StickToSelectionMode { get; }
		
		Vector3 GetCurrentPosition ();
		Vector3 GetGroundForward ();
		Vector3 GetGroundRight ();
        Vector3 ScreenOffsetToGroundOffset (Vector2 screenOffset);
		float GetBestViewDistance (float viewArea);
		void SetScreenCenterOffset (Vector2 offset);
		void MakeDeltaZoom (float delta);
		void RotateOrPan (Vector2 deltaPixels, bool forcePan);
		void SwitchToNewView (DocumentViewMode newViewMode);
		void StickToSelection (IProductsSelection selection, Vector3 rotationCenter, Quaternion rotation);
		void StickToSelection (IProductsSelection selection);
		void FocusOn (IProductsSelection selection);
		void UnstickFromSelection ();
		void ResetCamera ();

	}

}
