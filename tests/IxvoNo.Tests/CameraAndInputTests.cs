/*
 * Checks the scene's camera and input stack on a server-backed test base, each test first calling
 * Start and then BuildScene. BuildScene adds an event system, clipboard, input manager and opened
 * document to the base's root, then builds a camera and a CameraController whose private component
 * fields are set by reflection before its Init. Tests press and release keys through Input and
 * advance FrameLoop frames between steps, then check the camera's pose, projections, raycasts,
 * screenshots, render jobs, input commands, modes and axes, and image drops.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using IxvoNo.CameraController;
using IxvoNo.Common;
using IxvoNo.Configuration;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using IxvoNo.Interfaces;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.UI;
using Xunit;

namespace IxvoNo.Tests
{
    public class CameraAndInputTests : ServerTestBase
    {
        private IxvoNo.InputManager.InputManager input;
        private EventSystem eventSystem;
        private IClipboard clipboard;
        private IxvoNo.CameraController.CameraController cameraController;
        private Camera sceneCamera;

        /// <summary>
        /// Looks only on the target's runtime type: a private field declared on a base class is not
        /// found, and GetField then gives null, so SetValue throws on a misspelt or inherited name.
        /// </summary>
        private static void SetField(object target, string name, object value) =>
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);

        /// <summary>The scene's camera rig and input, joined as the first scene and Root join them.</summary>
        private void BuildScene()
        {
            var globalConfig = Resources.Load<GlobalConfig>("GlobalConfig");
            var clientConfig = Resources.Load<ClientConfig>("ClientConfig");
            // Set on the loaded config before that config is handed to the camera controller's
            // Init below.
            clientConfig.screenshotConfig.timeDelayToCompleteRendering = 0.05f;
            eventSystem = root.AddComponent<EventSystem>();
            clipboard = root.AddComponent<IxvoNo.Clipboard.Clipboard>();
            input = root.AddComponent<IxvoNo.InputManager.InputManager>();
            // The clipboard and event system are added first because Init takes both.
            input.Init(globalConfig.input, clipboard, eventSystem);
            var document = root.AddComponent<IxvoNo.OpenedDocument.OpenedDocument>();
            document.Init(globalConfig, clientConfig);

            var cameraObject = new GameObject("SceneCamera");
            cameraObject.transform.SetParent(root.transform);
            sceneCamera = cameraObject.AddComponent<Camera>();
            // HDRP cameras carry this companion component next to the Camera.
            cameraObject.AddComponent<HDAdditionalCameraData>();
            var mover = cameraObject.AddComponent<CameraMover>();
            var controllerObject = new GameObject("CameraController");
            controllerObject.transform.SetParent(root.transform);
            cameraController = controllerObject.AddComponent<IxvoNo.CameraController.CameraController>();
            // These four fields are filled before Init, which is the only place the controller is
            // given the config, data, input and document.
            SetField(cameraController, "camera", sceneCamera);
            SetField(cameraController, "cameraMover", mover);
            SetField(cameraController, "reflectionProbeManager", controllerObject.AddComponent<ReflectionProbeManager>());
            SetField(cameraController, "capture", controllerObject.AddComponent<FFmpegOut.CaptureManual>());
            cameraController.Init(globalConfig, clientConfig, data, input, document);
            // One frame lets the new components run their first update before a test reads the
            // camera pose.
            FrameLoop.RunFrame();
        }

        /// <summary>Holds a key for some frames, or for some time when seconds are given.</summary>
        private void Hold(KeyCode key, int frames, float seconds = 0)
        {
            Input.PressKey(key);
            for (int i = 0; i < frames; i++) FrameLoop.RunFrame();
            // The condition never holds, so RunUntil waits out the full time; its false result is
            // ignored.
            if (seconds > 0) FrameLoop.RunUntil(() => false, seconds);
            Input.ReleaseKey(key);
            // One frame after the release lets the input manager see the key up.
            FrameLoop.RunFrame();
        }

        [Fact]
        public void TheCameraOrbitsPansAndZoomsFromTheKeysAndComesBackAfterARenderJob()
        {
            Start();
            BuildScene();
            // The point the camera is expected to orbit around and look at.
            var focus = new Vector3(0, 1, 0);
            var pose = (sceneCamera.transform.position, sceneCamera.transform.rotation);
            Hold(KeyCode.RightArrow, 1, 0.2f);
            Assert.True(Math.Abs(pose.rotation.eulerAngles.y - sceneCamera.transform.rotation.eulerAngles.y) > 5);
            // Yaw changes by more than 5 degrees while the distance to the focus holds to three
            // decimals, which makes it an orbit rather than a move.
            Assert.Equal((pose.position - focus).magnitude, (sceneCamera.transform.position - focus).magnitude, 3);

            var rotation = sceneCamera.transform.rotation;
            var position = sceneCamera.transform.position;
            // Shift held turns the arrow into a pan: the rotation stays, the height stays within
            // 1e-4 and the move goes along the ground-forward direction.
            Input.PressKey(KeyCode.LeftShift);
            Hold(KeyCode.UpArrow, 1, 0.2f);
            Input.ReleaseKey(KeyCode.LeftShift);
            Assert.True(rotation == sceneCamera.transform.rotation);
            var moved = sceneCamera.transform.position - position;
            Assert.True(moved.magnitude > 0.01f && Math.Abs(moved.y) < 1e-4f);
            Assert.True(Vector3.Dot(moved, cameraController.Mover.GetGroundForward()) > 0);

            var before = sceneCamera.transform.position;
            // E held for five frames must bring the camera forward along its view direction.
            Hold(KeyCode.E, 5);
            Assert.True(Vector3.Dot(sceneCamera.transform.position - before, sceneCamera.transform.forward) > 0.01f);

            var saved = cameraController.GetExternalRendererData(Guid.Empty, Guid.NewGuid(), ExternalRendererJobType.RenderToPng);
            Assert.Equal(sceneCamera.transform.position, saved.cameraPosition);
            var userPose = sceneCamera.transform.position;
            var job = saved;
            // The job asks for a far pose (10, 10, 10); after it completes and one frame passes,
            // the camera must be back at the user's pose.
            job.cameraPosition = new Vector3(10, 10, 10);
            Assert.NotNull(Settle(cameraController.GetFile(job, _ => { }), out _));
            FrameLoop.RunFrame();
            Assert.Equal(userPose, sceneCamera.transform.position);
        }

        [Fact]
        public void ProjectsBetweenWorldAndScreenAndPicksTheObjectUnderAPoint()
        {
            Start();
            BuildScene();
            var focus = new Vector3(0, 1, 0);
            // With the camera aimed at the focus, its projection lands at the screen's middle.
            var center = cameraController.WorldPointToScreen(focus, Vector2.zero, Vector2.zero);
            Assert.Equal(Screen.width / 2f, center.x, 1);
            Assert.Equal(Screen.height / 2f, center.y, 1);
            Assert.True(cameraController.WorldPointWithinCameraView(focus));
            // A point 5 units behind the camera is out of view.
            Assert.False(cameraController.WorldPointWithinCameraView(sceneCamera.transform.position - sceneCamera.transform.forward * 5));

            var box = new GameObject("Box");
            box.transform.position = focus;
            box.AddComponent<BoxCollider>();
            Assert.True(cameraController.Raycast(center, out var hit));
            Assert.Same(box.transform, hit.transform);
            // A default BoxCollider is 1 unit wide, so the near face lies 0.5 before its centre:
            // with the camera 5 away, the hit distance is 4.5, checked to whole units.
            Assert.Equal((sceneCamera.transform.position - focus).magnitude - 0.5f, hit.distance, 0);
            // A point near the screen's corner misses the box.
            Assert.False(cameraController.Raycast(new Vector2(5, 5), out _));
            UnityEngine.Object.Destroy(box);
        }

        [Fact]
        public void ScreenshotsHaveTheAskedSizeWithOrWithoutTheWatermark()
        {
            Start();
            Assert.True(Reach(ConnectionState.DatabaseSelected));
            Assert.Null(Settle(profile.Authentication.Login(AdminEMail, AdminPassword, false)));
            BuildScene();
            // An empty scene shot from above: 1600 x 1200, matching the controller's screenshot
            // resolution, with no red anywhere.
            var plain = Settle(cameraController.GetImage("plan.png", CameraShotSettings.Empty(CameraShotType.RectangularTopDownOrthogonal), true), out var error);
            Assert.Null(error);
            var texture = new Texture2D(2, 2);
            texture.LoadImage(plain.Body);
            Assert.Equal(cameraController.GetScreenshotResolution(), new Vector2Int(texture.width, texture.height));
            Assert.Equal((1600, 1200), (texture.width, texture.height));
            Assert.All(texture.GetPixels32(), p => Assert.Equal(0, p.r));

            var logo = new Texture2D(8, 8);
            logo.SetPixels32(Enumerable.Repeat(new Color32(255, 0, 0, 255), 64).ToArray());
            var logoId = Guid.NewGuid();
            // An all-red 8 x 8 logo posted under a new id, which the watermark settings then name.
            Settle(data.Images.Post(DTS.Image.Create(logoId, "logo.png", "", logo.EncodeToPNG())));
            var settings = CameraShotSettings.Empty(CameraShotType.Perspective);
            settings.teamLogoId = logoId;
            // The placeholder spans x 0.8 to 0.95 and y 0.05 to 0.2 of the image.
            settings.watermark = new Watermark { addTeamLogoAsWatermark = true, placeholderNormalizedPosition = new Rect(0.8f, 0.05f, 0.15f, 0.15f) };
            var marked = Settle(cameraController.GetImage("view.png", settings, true), out error);
            Assert.Null(error);
            texture.LoadImage(marked.Body);
            var pixels = texture.GetPixels32();
            // Samples by fractions of the image, rows counted from the bottom as GetPixels32
            // orders them: At(0.875, 0.125) on 1600 x 1200 reads pixel (1400, 150), index 150 *
            // 1600 + 1400.
            Color32 At(float x, float y) => pixels[(int)(y * texture.height) * texture.width + (int)(x * texture.width)];
            // The placeholder's centre shows the red logo while the image's middle stays free of
            // red.
            Assert.Equal(255, At(0.875f, 0.125f).r);
            Assert.Equal(0, At(0.5f, 0.5f).r);
        }

        [Fact]
        public void ExternalRenderJobsGiveAnImageOrAFrameSequence()
        {
            Start();
            BuildScene();
            // This local hides the base's data for the rest of the test.
            var data = cameraController.GetExternalRendererData(Guid.Empty, Guid.NewGuid(), ExternalRendererJobType.RenderToPng);
            var progress = new System.Collections.Generic.List<string>();
            var image = Settle(cameraController.GetFile(data, progress.Add), out var error);
            Assert.Null(error);
            // The first four bytes of the PNG signature.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, image.Body.Take(4));
            Assert.Equal(new[] { "single shot" }, progress);

            var clientConfig = Resources.Load<ClientConfig>("ClientConfig");
            (clientConfig.videoRecordConfig.cameraShotsCount, clientConfig.videoRecordConfig.videoFrameRate, clientConfig.videoRecordConfig.videoLength) = (4, 4, 2);
            data.externalRendererJobType = ExternalRendererJobType.RenderToVideo;
            var video = Settle(cameraController.GetFile(data, progress.Add), out error);
            Assert.Null(error);
            using (var zip = new ZipArchive(new MemoryStream(video.Body)))
                Assert.Equal(8, zip.Entries.Count(e => e.Name.StartsWith("frame_")));
            Assert.Contains("shot 4 of 4", progress);
            // Nothing is left of the finished job.
            Assert.Equal(0, cameraController.SecondsLeftToCompleteLastJob.Value);
        }

        [Fact]
        public void KeysBecomeCommandsModesAndAxesAndTabMovesTheFocus()
        {
            Start();
            BuildScene();
            var commands = new System.Collections.Generic.List<InputConfig.Command>();
            input.OnCommand += commands.Add;
            // Control mode is on only while Ctrl is held.
            Input.PressKey(KeyCode.LeftControl);
            Input.PressKey(KeyCode.C);
            FrameLoop.RunFrame();
            Assert.True(input.GetMode(InputConfig.Mode.Control).Value);
            Input.ReleaseKey(KeyCode.C);
            Input.ReleaseKey(KeyCode.LeftControl);
            FrameLoop.RunFrame();
            Assert.False(input.GetMode(InputConfig.Mode.Control).Value);
            // A bare C press follows Ctrl+C; across both, the list below holds exactly one copy
            // command.
            Input.PressKey(KeyCode.C);
            FrameLoop.RunFrame();
            Input.ReleaseKey(KeyCode.C);
            Input.PressKey(KeyCode.LeftArrow);
            FrameLoop.RunFrame();
            // Left arrow gives -1 on the X axis and 0 once released.
            Assert.Equal(-1, input.GetAxis(InputConfig.Axis.AxisX).Value);
            Input.ReleaseKey(KeyCode.LeftArrow);
            FrameLoop.RunFrame();
            Assert.Equal(new[] { InputConfig.Command.CopyToClipboard }, commands);
            Assert.Equal(0, input.GetAxis(InputConfig.Axis.AxisX).Value);

            // Fields at world positions, so Tab's choice depends on where they sit.
            InputField Field(string name, float x, float y)
            {
                var field = new GameObject(name).AddComponent<InputField>();
                field.transform.position = new Vector3(x, y, 0);
                return field;
            }
            var first = Field("First", 0, 0);
            var right = Field("Right", 200, 0);
            var below = Field("Below", 0, -50);
            first.Select();
            Hold(KeyCode.Tab, 1);
            // From First, Tab picks the field 50 below over the one 200 to the right.
            Assert.Same(below.gameObject, eventSystem.currentSelectedGameObject);
            // With a field selected, the arrow no longer reaches the axis.
            Input.PressKey(KeyCode.LeftArrow);
            FrameLoop.RunFrame();
            Assert.Equal(0, input.GetAxis(InputConfig.Axis.AxisX).Value);
            Input.ReleaseKey(KeyCode.LeftArrow); // held on, it turns the player's camera in the tests after this one
        }

        [Fact]
        public void ADroppedImageBecomesTheImageDropCommandWithItsTexture()
        {
            Start();
            BuildScene();
            var commands = new System.Collections.Generic.List<InputConfig.Command>();
            input.OnCommand += commands.Add;
            var path = Path.Combine(dataPath, "dropped.png");
            // A 6 x 2 PNG written in the base's data folder.
            File.WriteAllBytes(path, new Texture2D(6, 2).EncodeToPNG());

            // SendMessage calls the method on the root's components at once, so the command is
            // recorded without a frame.
            input.SendMessage("LoadImageFromFile", path);
            Assert.Equal(new[] { InputConfig.Command.IMAGE_DROP }, commands);
            Assert.True(clipboard.TryGet(out var content));
            // The clipboard holds the dropped picture as a texture at its file's 6 x 2 size.
            Assert.Equal((ClipboardContent.Type.Texture, 6, 2), (content.type, content.texture.width, content.texture.height));
        }
    }
}
