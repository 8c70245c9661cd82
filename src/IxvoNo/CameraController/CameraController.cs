/*
 * Owns the interactive scene camera and produces still images and turntable videos from it. Each
 * shot is taken by a hidden child camera that copies the scene camera's settings. That camera
 * renders into a temporary RenderTexture for a configured delay, and the result is read back into
 * a Texture2D; ImageCombiner then merges any overlay and team-logo watermark. GetFile runs
 * external render jobs: it pauses the mover, places the scene camera from ExternalRendererData,
 * and either takes one PNG or chains one promise per rotated shot that feeds frames to the capture
 * component before encoding. Init must run before any shot, because it stores the configs and
 * creates the screenshot camera.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FFmpegOut;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using IxvoNo.Common;
using IxvoNo.Common.Extensions;
using IxvoNo.Common.Promises;
using IxvoNo.Common.Serialization;
using IxvoNo.Common.StatefulEvent;
using IxvoNo.Common.Timers;
using IxvoNo.Configuration;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using IxvoNo.DTS.Products;
using IxvoNo.Helpers;
using IxvoNo.Interfaces;

namespace IxvoNo.CameraController
{
	using static LogHelper.Collector;

	/// <summary>
	/// Exposes the scene camera for interaction and queries, and builds images, videos and overlays
	/// through chained promises.
	/// </summary>
	public class CameraController : MonoBehaviour, ICameraController
	{
		/// <summary>
		/// Raised just before a shot renders, with the requested projection type, after reflection
		/// probes are ready and a render has ended.
		/// </summary>
		public event Action<CameraShotType> OnCameraShotPrepare = _ => { };

		/// <summary>
		/// Raised after the screenshot camera has been disabled again, before the texture is read
		/// back.
		/// </summary>
		public event Action OnCameraShotCompleted = () => { };

		[SerializeField] private Camera camera;
		[SerializeField] private CameraMover cameraMover;
		[SerializeField] private ReflectionProbeManager reflectionProbeManager;
		[SerializeField] private CaptureManual capture;

		/// <summary>
		/// Rough seconds remaining for the running GetFile job; it is reset to 0 whenever that job
		/// settles.
		/// </summary>
		private readonly StatefulEventInt<int> secondsLeftToCompleteLastJob =
			StatefulEventInt.Create(0);

		private GlobalConfig globalConfig;
		private ClientConfig clientConfig;
		private IData data;
		private IOpenedDocument openedDocument;
		private Camera screenshotCamera;
		private HDAdditionalCameraData screenshotCameraData;

		/// <summary>
		/// Gate that resolves at the end of the next camera render; GetClearCameraShot waits on it
		/// so a shot starts from a frame boundary.
		/// </summary>
		private Deferred screenshotCameraRenderReadyDeferred;

		public ICameraMover Mover => cameraMover;
		public IStatefulEvent<int> SecondsLeftToCompleteLastJob => secondsLeftToCompleteLastJob;

		/// <summary> This camera provides a player user interaction. Do not use it for rendering screenshots! </summary>
		public Camera SceneCamera => camera;

		/// <summary>
		/// Subscribes for the object's lifetime; OnDestroy removes the handler so the pipeline
		/// keeps no reference to a destroyed controller.
		/// </summary>
		private void Awake()
		{
			RenderPipelineManager.endCameraRendering += OnEndCameraRendering;
		}

		private void OnDestroy()
		{
			RenderPipelineManager.endCameraRendering -= OnEndCameraRendering;
		}

		/// <summary>
		/// The handler fires for every camera that finishes rendering, not just the screenshot
		/// camera, so the first render of any camera releases a pending gate.
		/// </summary>
		private void OnEndCameraRendering(ScriptableRenderContext context, Camera camera)
		{
			if (screenshotCameraRenderReadyDeferred != null)
			{
				screenshotCameraRenderReadyDeferred.Resolve();
				// Clearing the field lets the next shot create a fresh gate instead of reusing one
				// that is already resolved.
				screenshotCameraRenderReadyDeferred = null;
			}
		}

		public void Init(GlobalConfig globalConfig, ClientConfig clientConfig, IData data, IInputManager inputManager,
		                 IOpenedDocument openedDocument)
		{
			this.globalConfig = globalConfig;
			this.clientConfig = clientConfig;
			this.data = data;
			this.openedDocument = openedDocument;

			cameraMover.Init(inputManager, globalConfig.camera, openedDocument.DocumentDimensions);
			camera.farClipPlane = this.globalConfig.camera.farClipPlane;

			// The screenshot camera is a child of this controller and starts disabled, so it
			// renders only while a shot enables it.
			var screenshotCameraGo = new GameObject("ScreenshotCamera");
			screenshotCameraGo.transform.SetParent(transform);
			screenshotCamera = screenshotCameraGo.AddComponent<Camera>();
			screenshotCamera.enabled = false;
			screenshotCameraData = screenshotCameraGo.AddComponent<HDAdditionalCameraData>();
		}

		/// <summary>
		/// Reports the texture size used for the top-down orthogonal shot type, as chosen by
		/// RenderTextureHelper from the client config.
		/// </summary>
		public Vector2Int GetScreenshotResolution()
			=> RenderTextureHelper.GetRenderTextureSizeByCameraShotType(
				clientConfig, CameraShotType.RectangularTopDownOrthogonal);

		/// <summary>
		/// A point counts as visible when its viewport x and y are within 0..1 and z is not
		/// negative, so points behind the camera are excluded.
		/// </summary>
		public bool WorldPointWithinCameraView(Vector3 worldPosition)
		{
			Vector3 viewport = camera.WorldToViewportPoint(worldPosition);
			return viewport.z >= 0
			    && viewport.x >= 0
			    && viewport.y >= 0
			    && viewport.x <= 1
			    && viewport.y <= 1;
		}

		public bool Raycast(Vector2 screenPos, out RaycastHit hitInfo)
		{
			var ray = camera.ScreenPointToRay(screenPos);
			return Physics.Raycast(ray, out hitInfo);
		}

		/// <summary>
		/// The world offset is applied along the camera's right and up axes before projecting, and
		/// the screen offset is added afterwards in pixels. For example, an offset of (0, 1) lifts
		/// the point one world unit along camera up, then a screen offset of (10, 0) moves it 10
		/// pixels right.
		/// </summary>
		public Vector2 WorldPointToScreen(Vector3 worldPos, Vector2 worldOffsetInCameraSpace, Vector2 screenOffset)
		{
			var worldSpaceOffset = camera.transform.right * worldOffsetInCameraSpace.x +
			                       camera.transform.up    * worldOffsetInCameraSpace.y;
			Vector2 screenPos = camera.WorldToScreenPoint(worldPos + worldSpaceOffset);
			return screenPos + screenOffset;
		}

		/// <summary>
		/// Takes a shot and encodes it; forcePngFormat ignores the configured format and JPEG
		/// quality.
		/// </summary>
		public IPromise<FileWrapper> GetImage(string fileName, CameraShotSettings settings, bool forcePngFormat)
		{
			var result = Deferred<FileWrapper>.GetFromPool();

			GetShot(settings)
				.Done(tex =>
				      {
					      if (forcePngFormat)
					      {
						      result.Resolve(FileWrapper.FromTexturePNG(fileName, tex));
						      return;
					      }

					      ImageFormat imageFormat = clientConfig.screenshotConfig.imageFormat;
					      int jpegCompressionQuality = clientConfig.screenshotConfig.jpegCompressionQuality;
					      result.Resolve(FileWrapper.FromTexture(fileName, tex, imageFormat, jpegCompressionQuality));
				      })
				.Fail(ex => result.Reject(ex));

			return result;
		}

		// Brilliant idea of promise hell
		private IPromise<Texture2D> GetShot(CameraShotSettings settings)
		{
			// Returns the raw shot unchanged when there is neither an overlay nor a logo
			// watermark; otherwise it builds the merged overlay at the shot's size and composites
			// it.
			var result = Deferred<Texture2D>.GetFromPool();

			GetClearCameraShot(settings)
				.Done(tex =>
				      {
					      if (settings.overlay == null && !settings.watermark.addTeamLogoAsWatermark)
					      {
						      result.Resolve(tex);
						      return;
					      }

					      // The overlay is laid out in pixels of the finished shot, so the logo
					      // rectangle matches the rendered resolution.
					      var size = new Vector2Int(tex.width, tex.height);
					      GetMergedOverlay(settings.overlay, settings.watermark, settings.teamLogoId, size)
						      .Done(overlay =>
						            {
							            ImageCombiner.Once(data, globalConfig.render, tex, overlay)
							                         .Done(tex2 => result.Resolve(tex2))
							                         .Fail(ex => result.Reject(ex));
						            })
						      .Fail(ex => result.Reject(ex));
				      })
				.Fail(ex => result.Reject(ex));

			return result;
		}

		/// <summary>
		/// Camera input stays paused for the whole job and is resumed in the Always handler,
		/// whether the job resolves or rejects.
		/// </summary>
		public IPromise<FileWrapper> GetFile(ExternalRendererData settings, Action<string> jobProgressCallback)
		{
			cameraMover.SetPause(true);

			// PNG jobs use the top-down orthogonal texture size; video jobs use the perspective
			// size.
			var cameraShotType = CameraShotType.Perspective;
			if (settings.externalRendererJobType == ExternalRendererJobType.RenderToPng)
				cameraShotType = CameraShotType.RectangularTopDownOrthogonal;

			var cameraShotSettings = new CameraShotSettings
			{
				projectionType = cameraShotType,
				paddingTopNormalized = 0,
				paddingBottomNormalized = 0,
				overlay = null,
				teamLogoId = (Guid)settings.teamLogoId,
				watermark = settings.externalRendererJobType == ExternalRendererJobType.RenderToPng
					? clientConfig.screenshotConfig.watermark
					: clientConfig.videoRecordConfig.watermark
			};

			// Estimate per shot is the render delay plus 3 seconds, rounded; a delay of 2.4 gives
			// 5.
			int approximatelySecondsPerFrameToRender = Mathf.RoundToInt(
				clientConfig.screenshotConfig.timeDelayToCompleteRendering + 3);

			var result = Deferred<FileWrapper>.GetFromPool();

			if (settings.externalRendererJobType == ExternalRendererJobType.RenderToVideo)
			{
				// Shots are chained sequentially from an already resolved promise, so each shot
				// starts only after the previous shot's frames are written.
				IPromise promise = Deferred.Resolved();
				int shotsCount = clientConfig.videoRecordConfig.cameraShotsCount;
				float videoFrameRate = clientConfig.videoRecordConfig.videoFrameRate;
				float videoLength = clientConfig.videoRecordConfig.videoLength;
				// Frames per shot spread the video over all shots, with at least one. For example,
				// 30 fps over 10 s with 60 shots gives 300 / 60 = 5 frames per shot.
				int framesPerCameraShot = Mathf.Max(1, Mathf.RoundToInt(videoFrameRate * videoLength / shotsCount));
				// Shots are evenly spaced around a full turn; with 60 shots each one rotates 6
				// degrees further.
				float rotationStep = 360f / shotsCount;

				capture.SetFrameRate(videoFrameRate);

				for (int i = 0; i < shotsCount; i++)
				{
					// The loop index is copied so every deferred lambda sees its own shot number,
					// not the final loop value.
					int frameIndex = i;
					promise = promise.Then(() =>
					                       {
						                       // For example, with 60 shots, 5 s per shot and
						                       // frameIndex 10, the estimate is 5 * 50 = 250
						                       // seconds.
						                       var secondsLeft = approximatelySecondsPerFrameToRender *
						                                         (shotsCount - frameIndex);
						                       secondsLeftToCompleteLastJob.Set(secondsLeft);
						                       jobProgressCallback($"shot {frameIndex + 1} of {shotsCount}");

						                       // The camera position is rotated about the world Y
						                       // axis through the origin, and its yaw is increased
						                       // by the same angle so it keeps facing the same way
						                       // relative to the scene.
						                       float rotationAngle = frameIndex * rotationStep;
						                       var q = Quaternion.AngleAxis(rotationAngle, Vector3.up);
						                       ExternalRendererData cs = settings;
						                       cs.cameraPosition = q * settings.cameraPosition;
						                       cs.cameraRotation.y += rotationAngle;
						                       ApplyExternalRendererData(cs);

						                       // Filled by Done before the chained frame steps run,
						                       // so every CreateFrame call receives this shot's
						                       // texture.
						                       Texture2D cameraShot = null;
						                       IPromise pr = GetShot(cameraShotSettings)
							                       .Done(texture => cameraShot = texture);

						                       // The same texture is written framesPerCameraShot
						                       // times, waiting one frame between writes.
						                       for (int j = 1; j <= framesPerCameraShot; j++)
							                       pr = pr.Then(() =>
							                                    {
								                                    capture.CreateFrame(cameraShot);
								                                    return Timers.WaitOneFrame();
							                                    });

						                       return pr;
					                       });
				}

				promise
					.Done(() =>
					      {
						      jobProgressCallback("encoding video...");
						      // Encoding finishes only after every shot's frames are queued; the
						      // resulting file is read fully into memory.
						      string videoPath = capture.FinishCapture();
						      result.Resolve(FileWrapper.FromFullPath(videoPath, File.ReadAllBytes(videoPath)));
					      })
					.Fail(ex => result.Reject(ex));
			}
			else
			{
				// A single shot has one estimate unit, and the camera is placed before the shot is
				// requested.
				secondsLeftToCompleteLastJob.Set(approximatelySecondsPerFrameToRender);
				ApplyExternalRendererData(settings);
				jobProgressCallback("single shot");

				// External still renders always return PNG, whatever the screenshot config format.
				GetImage("image", cameraShotSettings, true)
					.Done(image => result.Resolve(image))
					.Fail(ex => result.Reject(ex));
			}
			
			result.Always(() => cameraMover.SetPause(false));
			result.Always(() => secondsLeftToCompleteLastJob.Set(0));
			return result;
		}

		/// <summary>
		/// A positive orthographic size selects orthographic mode; zero or less switches to
		/// perspective with the given field of view.
		/// </summary>
		private void ApplyExternalRendererData(ExternalRendererData externalRendererData)
		{
			camera.transform.position = externalRendererData.cameraPosition;
			camera.transform.rotation = Quaternion.Euler(externalRendererData.cameraRotation);

			if (externalRendererData.orthographicSize > 0)
			{
				camera.orthographic = true;
				camera.orthographicSize = externalRendererData.orthographicSize;
			}
			else
			{
				camera.orthographic = false;
				camera.fieldOfView = externalRendererData.fieldOfView;
			}
		}

		/// <summary>
		/// Captures the current scene camera as job data. Only one of orthographicSize or
		/// fieldOfView is non-zero, which is what ApplyExternalRendererData relies on to choose the
		/// mode.
		/// </summary>
		public ExternalRendererData GetExternalRendererData(Guid teamLogoId,
		                                                    Guid documentRevisionId,
		                                                    ExternalRendererJobType externalRendererJobType)
		{
			var externalRendererData = new ExternalRendererData
			{
				teamLogoId = (GuidSerializable)teamLogoId,
				documentRevisionId = (GuidSerializable)documentRevisionId,
				cameraPosition = camera.transform.position,
				cameraRotation = camera.transform.rotation.eulerAngles,
				orthographicSize = camera.orthographic ? camera.orthographicSize : 0,
				fieldOfView = camera.orthographic ? 0 : camera.fieldOfView,
				externalRendererJobType = externalRendererJobType
			};

			return externalRendererData;
		}

		public void AttachCameraToCanvas(Canvas canvas)
		{
			canvas.worldCamera = camera;
		}

		private IPromise<Texture2D> GetClearCameraShot(CameraShotSettings settings)
		{
			Vector2Int resolution = RenderTextureHelper.GetRenderTextureSizeByCameraShotType(
				clientConfig, settings.projectionType);
			RenderTexture renderTexture = CreateRenderTexture(resolution);

			// Read once per shot, so every render step of that shot uses the same background
			// choice.
			var transparentBackground = clientConfig.screenshotConfig.transparentBackground;

			// Order: probes ready, next render end, prepare event, render, completed event; the
			// texture is read only after all of these.
			IPromise promise = Deferred.Resolved()
				.Then(() => reflectionProbeManager.WaitForProbes())
				.Then(() =>
				      {
					      // An existing gate is reused, so overlapping shot requests wait for the
					      // same render end.
					      if (screenshotCameraRenderReadyDeferred == null)
						      screenshotCameraRenderReadyDeferred = Deferred.GetFromPool();
					      return screenshotCameraRenderReadyDeferred;
				      })
				.Done(() => OnCameraShotPrepare.Invoke(settings.projectionType))
				.Then(() =>
				      {
					      // These types render the scene camera's own view, with a projection
					      // corrected for top and bottom padding.
					      switch (settings.projectionType)
					      {
						      case CameraShotType.RectangularTopDownOrthogonal:
						      case CameraShotType.Perspective:
						      case CameraShotType.App:
						      case CameraShotType.srgb:
						      case CameraShotType.CustomPerspective:
						      case CameraShotType.srgb_video_encoding:
						      {
							      Matrix4x4 customMatrix = GetMatrix(settings.paddingTopNormalized,
								      settings.paddingBottomNormalized,
								      renderTexture.width / (float)renderTexture.height);
							      return RenderScreenshotToTexture(transparentBackground, renderTexture, customMatrix);
						      }
						      // Orthographic keeps the projection copied from the scene camera, so
						      // padding is ignored for it.
						      case CameraShotType.Orthographic:
							      return RenderScreenshotToTexture(transparentBackground, renderTexture, null);
					      }

					      // Every other type is rendered as an axis-aligned orthographic view of
					      // the document; top-down views are rotated about Y by a stored setting.
					      float topDownViewYRotation = 0;
					      return GetTopDownViewYRotation()
					             .Done(_topDownViewYRotation =>
					                   {
						                   topDownViewYRotation = _topDownViewYRotation;
					                   })
					             .Then(() =>
					                   {
						                   return RenderProjectionToTexture(
							                   transparentBackground, renderTexture,
							                   settings.projectionType, topDownViewYRotation);
					                   });
				      })
				.Done(() => OnCameraShotCompleted.Invoke());

			var result = Deferred<Texture2D>.GetFromPool();

			promise
				.Done(() =>
				      {
					      // Read back before the texture is discarded and destroyed by Always,
					      // which runs on both success and failure.
					      Texture2D tex = renderTexture.RenderTextureToTexture2D(true);
					      renderTexture.DiscardContents();
					      result.Resolve(tex);
				      })
				.Fail(ex => result.Reject(ex))
				.Always(() => Destroy(renderTexture));

			return result;
		}

		private IPromise RenderScreenshotToTexture(bool transparentBackground,
		                                           RenderTexture renderTarget,
		                                           Matrix4x4? customMatrix)
		{
			// Settings and HD camera data are copied each time, so the shot follows the scene
			// camera's current state.
			screenshotCamera.CopyFrom(camera);
			screenshotCamera.transform.localPosition = Vector3.zero;
			screenshotCamera.transform.localRotation = Quaternion.identity;
			camera.GetComponent<HDAdditionalCameraData>().CopyTo(screenshotCameraData);
			// Renders all layers, regardless of the scene camera's mask.
			screenshotCamera.cullingMask = -1;
			// Depth-only clearing skips the skybox, leaving the background to whatever the texture
			// holds.
			screenshotCamera.clearFlags = transparentBackground ? CameraClearFlags.Depth : CameraClearFlags.Skybox;
			screenshotCamera.targetTexture = renderTarget;
			if (customMatrix.HasValue)
				screenshotCamera.projectionMatrix = customMatrix.Value;

			screenshotCamera.enabled = true;

			// The camera stays enabled for the configured delay so several frames render before it
			// is switched off.
			return Timers.WaitUnscaled(clientConfig.screenshotConfig.timeDelayToCompleteRendering)
			             .Done(() => screenshotCamera.enabled = false);
		}

		/// <summary>
		/// Shrinks the view to the part left after padding and shifts it by half the padding
		/// difference. For example, top 0.2 and bottom 0.1 leave 0.7 visible with a y correction of
		/// 0.1 * 0.5 / 0.7 ≈ 0.071. An orthographic size of 5 becomes 3.5, and a 60° field of view
		/// becomes 2 * atan(tan 30° * 0.7) ≈ 44°. Zero padding leaves the projection unchanged.
		/// </summary>
		private Matrix4x4 GetMatrix(float paddingTopNormalized,
		                            float paddingBottomNormalized,
		                            float aspectRatio)
		{
			float summaryPaddingNormalized = paddingBottomNormalized + paddingTopNormalized;
			float visibleAreaRatio = 1 - summaryPaddingNormalized;

			var correction = new Vector2(0,
				(paddingTopNormalized - paddingBottomNormalized) * 0.5f) * (1f / visibleAreaRatio);

			if (camera.orthographic)
			{
				var orthographicSize = camera.orthographicSize * visibleAreaRatio;
				return ProjectionMatrixUtility.GetMatrixOrthographic(camera.nearClipPlane, camera.farClipPlane,
					aspectRatio, orthographicSize, correction);
			}

			var fov = Mathf.Atan(Mathf.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad) * visibleAreaRatio) * 2 *
			          Mathf.Rad2Deg;
			return ProjectionMatrixUtility.GetMatrixPerspective(camera.nearClipPlane, camera.farClipPlane,
				aspectRatio, fov, correction);
		}

		/// <summary>
		/// Fits the document into an orthographic camera that looks along one axis and is centred
		/// on the origin at half the document height.
		/// </summary>
		private IPromise RenderProjectionToTexture(bool transparentBackground,
		                                           RenderTexture renderTarget,
		                                           CameraShotType projectionType,
		                                           float topDownViewYRotation)
		{
			Vector3 docSize = openedDocument.DocumentDimensions.Value;

			//Model should not have huge height; correct for that
			docSize.y = Mathf.Min(docSize.y, globalConfig.camera.minProductHeightToView);

			GetGeometricInfo(projectionType, docSize, topDownViewYRotation,
				out float contentWidth, out float contentHeight, out float contentDepth, out Vector3 forward,
				out Vector3 up);

			float margin = globalConfig.camera.sceneMargin;
			float halfHeight = contentHeight * 0.5f + margin;
			float halfWidth = contentWidth * 0.5f + margin;
			// The size must fit both axes. For example, 10 by 4 content with margin 1 gives
			// half-height 3 and half-width 6; at 1920x1080, 6 * 1080 / 1920 = 3.375, so 3.375
			// wins.
			float requiredOrthoSize = Mathf.Max(halfHeight, halfWidth * renderTarget.height / renderTarget.width);

			screenshotCamera.CopyFrom(camera);
			screenshotCamera.transform.position = new Vector3(0, docSize.y * 0.5f, 0);
			screenshotCamera.transform.rotation = Quaternion.LookRotation(forward, up);
			screenshotCamera.orthographic = true;
			screenshotCamera.orthographicSize = requiredOrthoSize;
			screenshotCamera.clearFlags = transparentBackground ? CameraClearFlags.Depth : CameraClearFlags.Skybox;
			screenshotCamera.targetTexture = renderTarget;

			// A negative near plane lets the camera see geometry behind its centre, half the
			// content depth plus the margin.
			screenshotCamera.nearClipPlane = -contentDepth * 0.5f - margin;
			screenshotCamera.farClipPlane = globalConfig.camera.farClipPlane;

			screenshotCamera.enabled = true;

			return Timers.WaitUnscaled(clientConfig.screenshotConfig.timeDelayToCompleteRendering)
			             .Done(() => screenshotCamera.enabled = false);
		}

		//contentWidth, contentHeight, contentDepth, forward, up
		private static void GetGeometricInfo(CameraShotType projectionType, Vector3 docSize,
		                                     float topDownViewYRotation, out float contentWidth, out float contentHeight,
		                                     out float contentDepth, out Vector3 forward, out Vector3 up)
		{
			// Maps each view to the document axes that appear as width, height and depth, and to
			// the camera's look and up directions.
			switch (projectionType)
			{
				// Top-down views look straight down, and their up vector turns the image about Y
				// by the stored rotation.
				case CameraShotType.RectangularTopDown:
				case CameraShotType.TopDown:
				case CameraShotType.BirdEye:
					contentWidth = docSize.x;
					contentHeight = docSize.z;
					contentDepth = docSize.y;
					forward = Vector3.down;
					up = Quaternion.AngleAxis(topDownViewYRotation, Vector3.up) * Vector3.forward;
					break;
				// Bottom-up looks straight up but uses the same rotated up vector.
				case CameraShotType.RectangularBottomUp:
					contentWidth = docSize.x;
					contentHeight = docSize.z;
					contentDepth = docSize.y;
					forward = Vector3.up;
					up = Quaternion.AngleAxis(topDownViewYRotation, Vector3.up) * Vector3.forward;
					break;
				// Side views show the z extent as width and the x extent as depth.
				case CameraShotType.RectangularSideViewXAxisLeft:
				case CameraShotType.LeftDown:
					contentWidth = docSize.z;
					contentHeight = docSize.y;
					contentDepth = docSize.x;
					forward = Vector3.right;
					up = Vector3.up;
					break;
				case CameraShotType.RectangularSideViewXAxisRight:
				case CameraShotType.RightDown:
					contentWidth = docSize.z;
					contentHeight = docSize.y;
					contentDepth = docSize.x;
					forward = Vector3.left;
					up = Vector3.up;
					break;
				case CameraShotType.RectangularSideViewZAxisForward:
				case CameraShotType.FrontDown:
					contentWidth = docSize.x;
					contentHeight = docSize.y;
					contentDepth = docSize.z;
					forward = Vector3.forward;
					up = Vector3.up;
					break;
				// Any type not listed looks along -Z at the document's x-y face.
				default:
					contentWidth = docSize.x;
					contentHeight = docSize.y;
					contentDepth = docSize.z;
					forward = Vector3.back;
					up = Vector3.up;
					break;
			}
		}

		/// <summary>
		/// Always resolves: a missing or unparsable setting is logged and becomes 0 degrees, so a
		/// shot never fails on this value.
		/// </summary>
		private IPromise<float> GetTopDownViewYRotation()
		{
			var dataResult = Deferred<float>.GetFromPool();
			data.Settings.Get(SettingPrivateKey.RotateTopdownViewAroundYInDegrees)
			    .Done(valueStr =>
			          {
				          if (Serializator.TryStringToFloat(valueStr, out float floatResult))
					          dataResult.Resolve(floatResult);
				          else
				          {
					          LogError(this, $"can't parse RotateTopdownViewAroundYInDegrees value: '{valueStr}'");
					          dataResult.Resolve(0);
				          }
			          })
			    .Fail(e =>
			          {
				          LogError(this, $"can't receive RotateTopdownViewAroundYInDegrees: {e.Message}");
				          dataResult.Resolve(0);
			          });
			return dataResult;
		}

		private RenderTexture CreateRenderTexture(Vector2Int size)
		{
			var format = camera.allowHDR ? RenderTextureFormat.DefaultHDR : RenderTextureFormat.Default;
			// 24-bit depth buffer; HDR format follows the scene camera's HDR flag.
			var renderTexture = new RenderTexture(size.x, size.y, 24, format);
			// With MSAA allowed, the quality setting's sample count is used; otherwise 1 sample
			// means no multisampling.
			renderTexture.antiAliasing = camera.allowMSAA ? QualitySettings.antiAliasing : 1;
			return renderTexture;
		}

		private IPromise<IEnumerable<ArtboardElement>> GetMergedOverlay(IEnumerable<ArtboardElement> overlay,
		                                                                Watermark watermark,
		                                                                Guid teamLogoTextureId,
		                                                                Vector2Int resultTextureSize)
		{
			// With no logo requested, or an empty logo id, the given overlay passes through
			// unchanged, even if it is null.
			if (watermark.addTeamLogoAsWatermark == false || teamLogoTextureId == Guid.Empty)
				return Deferred<IEnumerable<ArtboardElement>>.Resolved(overlay);

			// The logo image is fetched asynchronously; a failed fetch rejects the whole overlay.
			var result = Deferred<IEnumerable<ArtboardElement>>.GetFromPool();
			data.Images.Get(teamLogoTextureId)
			    .Done(teamLogoTexture => { result.Resolve(GetMergedOverlay(overlay, teamLogoTexture,
				                        watermark.placeholderNormalizedPosition, resultTextureSize)); })
			    .Fail(ex => result.Reject(ex));

			return result;
		}

		private IEnumerable<ArtboardElement> GetMergedOverlay(IEnumerable<ArtboardElement> overlay,
		                                                      Image teamLogoTexture,
		                                                      Rect normalizedPosition,
		                                                      Vector2Int resultTextureSize)
		{
			// Existing overlay elements come first; the logo element is always yielded last.
			if (overlay != null)
			{
				foreach (ArtboardElement artboardElement in overlay)
					yield return artboardElement;
			}

			// Converts the normalized placeholder to pixels; with a 1000x500 texture, xMin 0.8 and
			// yMin 0.8 become a minimum corner at (800, 400).
			var rect = Rect.MinMaxRect(normalizedPosition.xMin * resultTextureSize.x,
				normalizedPosition.yMin                        * resultTextureSize.y,
				normalizedPosition.xMax                        * resultTextureSize.x,
				normalizedPosition.yMax                        * resultTextureSize.y);

			// The smaller of the two ratios keeps the logo's aspect ratio and fits it inside the
			// rectangle.
			float ratioX = rect.size.x / teamLogoTexture.Texture.width;
			float ratioY = rect.size.y / teamLogoTexture.Texture.height;
			float ratioFit = Mathf.Min(ratioX, ratioY);

			// Position is measured from the texture centre, so the rectangle centre is offset by
			// half the texture size.
			var watermarkParams = new ArtboardElement
			{
				position = rect.center - (Vector2)resultTextureSize * 0.5f,
				rotation = 0,
				size = new Vector2(teamLogoTexture.Texture.width, teamLogoTexture.Texture.height) * ratioFit,
				layer = ArtboardElement.Layer.FrontOverlay,
				orderInLayer = 0,
				textureId = teamLogoTexture.id
			};
			yield return watermarkParams;
		}
	}
}
