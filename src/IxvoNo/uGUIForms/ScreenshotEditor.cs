/*
 * Screenshot editing window built on ImageEditor. Initialize wires the base editor's confirm and
 * cancel handlers, sizes and places a team logo relative to the render texture, and resolves its
 * promise once the logo lookup has settled and content is scheduled. On confirm, the drawings last
 * captured by the state callback given to the base Initialize are saved as the user's workboard
 * meta data and packed into CameraShotSettings, with padding taken from the base texture's
 * on-screen rect. AddTeamLogoAndStart restores the saved artboard, marks the current logo element
 * and sets the content two frames later. A command fades the controls in or out.
 */
using System;
using System.Collections.Generic;
using IxvoNo.Attributes.LocalResources;
using IxvoNo.Data;
using IxvoNo.Interfaces;
using IxvoNo.Utility;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using IxvoNo.Common.Serialization;
using IxvoNo.DataTransfer;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using IxvoNo.DTS.Products;
using IxvoNo.Configuration;
using IxvoNo.Helpers;
using IxvoNo.NodeSystem.Nodes;
using IxvoNo.UI.Controls;
using IxvoNo.Common.Promises;
using IxvoNo.Data.Enums;
using Image = IxvoNo.DTS.Image;
using Object = System.Object;

using IxvoNo.Common.Timers;
using UnityExtensions;
using UnityExtensions.Extensions;
using Rect = UnityEngine.Rect;


namespace IxvoNo.uGUIForms
{
    using Root = IxvoNo.Root.Root;
    using Core = IxvoNo.Core.Core;

    [ResourcesPathAttribute("UI/Forms/ScreenshotEditor")]
    public class ScreenshotEditor : ImageEditor
    {
        public Material TexturesMixerMaterial;

        [SerializeField] private float showHideAnimationDuration = 0.3f;
        /// <summary>
        /// Canvas group whose alpha fades the editor's controls; the grid lines toggle is parented
        /// under it so it fades with them.
        /// </summary>
        [SerializeField] private CanvasGroup showHideAnimator;

        public override UILayers myUILayer
        {
            get { return UILayers.Windows; }
        }

        public IPromise Initialize(Vector2 teamLogoScreenSize, Action<ButtonProcessResultCallbacks> onCancel,
            Action<Action<Guid, Texture2D>> onUploadImageRequest,
            Action<CameraShotSettings, ButtonProcessResultCallbacks> onScreenshotDataReady)
        {
            // Resolved only inside Always, after the team logo lookup has succeeded or failed and
            // AddTeamLogoAndStart has been called.
            var deffered = new Deferred();
            var renderTextureSize = Root.CameraController.GetScreenshotResolution();
            // Stays null until the state callback passed to the base Initialize runs; the confirm
            // handler reads it through the shared closure.
            var userDrawings = null as List<ArtboardElement>;
            
            var onScreenshotDataReadyInternal = new Action<ButtonProcessResultCallbacks>((callbacks) =>
                {
                    //---Save current state of drawings to meta data---
                    var newArtboardState = new ArtboardState(userDrawings);
                    var myId = Root.Profile.CurrentUserInfo.Value.id;
                    Root.Data.Users.SetMetaData(myId, UserMetaDataKey.WorkboardState, newArtboardState);
                    // Padding comes from the normalized rect with y rising upward: for yMin 0.05
                    // and yMax 0.9, the top padding is 0.1 and the bottom padding is 0.05.
                    var baseTextureNormalizedCornerRect = baseTexture.GetScreenRectNormalized();
                    var normalizedTopPadding = 1.0f - baseTextureNormalizedCornerRect.yMax;
                    var normalizedBottomPadding = baseTextureNormalizedCornerRect.yMin;
                    // The switcher value is read when confirm runs, so a user's change after it
                    // was set to the preview format is respected.
                    var captureType =
                        Core.WindowsManager.Overlay.ExternalRendererJobTypeSwitcher.SelectedValue.Value;
                    // Video recording selects the video encoding and the video watermark; every
                    // other capture type uses srgb and the screenshot watermark.
                    var cameraShotSettings = new CameraShotSettings()
                    {
                        projectionType = captureType == ExternalRendererJobType.RecordVideo ? CameraShotType.srgb_video_encoding : CameraShotType.srgb,
                        paddingTopNormalized = normalizedTopPadding,
                        paddingBottomNormalized = normalizedBottomPadding,
                        overlay = userDrawings,
                        teamLogoId = Root.Profile.CurrentTeamInfo.Value.logoId,
                        watermark = captureType == ExternalRendererJobType.RecordVideo ? Root.ClientConfig.videoRecordConfig.watermark : Root.ClientConfig.screenshotConfig.watermark
                    };
                    onScreenshotDataReady(cameraShotSettings, callbacks);
                });
            Initialize(Anchor.UpperRight, onScreenshotDataReadyInternal, 
                Anchor.LowerRight, onCancel, true,onUploadImageRequest, 
                   () =>
                {
                    userDrawings = GetCurrentState();
                });
            // Scales the logo by the square root of the pixel-count ratio, keeping its share of
            // the area: a 3840x2160 texture on a 1920x1080 screen gives ratio 4, so a 100x50 logo
            // becomes 200x100.
            var teamLogoSize = teamLogoScreenSize * Mathf.Sqrt((float)(renderTextureSize.x * renderTextureSize.y) / (Screen.width * Screen.height));
            // Position is measured from the texture centre with y up, so the logo's top-left
            // corner sits the offset inside the top-left corner: for 200x100 in 3840x2160 with
            // offset O, x = 100 + O - 1920 and y = 1080 - 50 - O.
            var teamLogoAnchoredPosition = new Vector2(
                teamLogoSize.x * 0.5f + Defaults.ScreenshotTeamLogoOffsetFromCorner - renderTextureSize.x * .5f,
                -(teamLogoSize.y * 0.5f + Defaults.ScreenshotTeamLogoOffsetFromCorner) + renderTextureSize.y * .5f);
            var teamLogoid = Root.Profile.CurrentTeamInfo.Value.logoId;
            // If the team logo cannot be fetched, the client's brand logo is cached locally and
            // its id is used instead.
            Root.Profile.GetCurrentTeamLogo().Fail(ex =>
            {
                var dtsImage = Image.Create(Root.ClientConfig.brandLogoTexture);
                Root.Data.Images.CacheLocal(dtsImage);
                teamLogoid = dtsImage.id;
            }).Always(() =>
            {
                AddTeamLogoAndStart(teamLogoid, renderTextureSize, teamLogoAnchoredPosition, teamLogoSize);
                deffered.Resolve();
            });
            if (Root.ClientConfig.screenshotConfig.showGridLinesToggleOnScreenshotScreen)
            {
                var myId = Root.Profile.CurrentUserInfo.Value.id;
                // The stored toggle state is applied to the scene before the toggle is built, so
                // the control and the grid start in agreement.
                Root.Data.Users.GetMetaData(myId, UserMetaDataKey.ScreenshotShowGridLinesToggleState).Done(showGridLinesToggleStateJson =>
                {
                    var showGridLines = ((BooleanForJson)showGridLinesToggleStateJson).GetValue();
                    FindObjectOfType<SceneController>().SetManualGridVisibleModeForScreenshot(showGridLines);
                    ToggleIxvoNo.CreateFloat(showHideAnimator.transform, Anchor.LowerLeft).Initialize(LocalizationKey.DisplayGridLines, showGridLines, newValue =>
                    {
                        var newValueBooleanForJson = new BooleanForJson(newValue);
                        Root.Data.Users.SetMetaData(myId, UserMetaDataKey.ScreenshotShowGridLinesToggleState, newValueBooleanForJson);
                        FindObjectOfType<SceneController>().SetManualGridVisibleModeForScreenshot(newValue);
                    });
                });
            }
            gameObject.AddComponent<CloseWindowOnDisconnect>().Init();
            AnimateShowHide();
            Core.WindowsManager.Overlay.ExternalRendererJobTypeSwitcher.SetVisible(true);
            // Shows the capture type switcher and resets it to the preview format each time the
            // editor opens.
            Core.WindowsManager.Overlay.ExternalRendererJobTypeSwitcher.SetValue(ExternalRendererJobType.FormatForPreviewRenderTexture);
            return deffered;
        }
        
        /// <summary>
        /// Loads the saved artboard, then makes the given logo the only element on the team logo
        /// layer before handing the elements to SetContent.
        /// </summary>
        void AddTeamLogoAndStart(Guid? teamLogoID, Vector2Int renderTextureSize, Vector2 teamLogoAnchoredPosition,
            Vector2 teamLogoSize)
        {
            var myId = Root.Profile.CurrentUserInfo.Value.id;
                    Root.Data.Users.GetMetaData(myId, UserMetaDataKey.WorkboardState).Done(artboardStateJson =>
                    {
                        var artboardState = (ArtboardState)artboardStateJson;
                        var elements = artboardState.GetElements();
                        // Any logo element from an earlier session drops to the ordinary drawing
                        // layer, so only the current logo keeps the team logo layer.
                        elements.ForEach(x=> 
                        {
                            if (x.layer == ArtboardElement.Layer.ScreenshotTeamLogo)
                            {
                                x.layer = ArtboardElement.Layer.DrawWorkboard;
                            }
                        });
                        if (teamLogoID.HasValue)
                        {
                            // An existing element with this texture keeps the user's position and
                            // size and is only relabelled; otherwise a new one is added at the
                            // default place and size.
                            var teamLogoIndex = elements.FindIndex(x => x.textureId == teamLogoID.Value);
                            if(teamLogoIndex == -1)
                            {
                                var teamLogoElement = new ArtboardElement()
                                {
                                    position = teamLogoAnchoredPosition,
                                    layer = ArtboardElement.Layer.ScreenshotTeamLogo,
                                    rotation = 0,
                                    size = teamLogoSize,
                                    textureId = teamLogoID.Value
                                };
                                elements.Add(teamLogoElement);
                            }
                            else
                            {
                                var teamLogoElement = elements[teamLogoIndex];
                                teamLogoElement.layer = ArtboardElement.Layer.ScreenshotTeamLogo;
                                elements[teamLogoIndex] = teamLogoElement;
                            }
                        }

                        Timers.WaitOneFrame().Done(()=>
                        {
                            Timers.WaitOneFrame().Done(()=>
                            {
                                // Unity's overloaded comparison makes this false once the window
                                // is destroyed during the wait, which skips SetContent.
                                if (this != null)
                                {
                                    SetContent(renderTextureSize, elements);
                                }
                            });
                        });
                    });
        }

        /// <summary>
        /// The toggle command flips control visibility here; every other command goes to the base
        /// editor.
        /// </summary>
        protected internal override void HandleCommand(InputConfig.Command command)
        {
            if (command == InputConfig.Command.ScreenshotToggleButtons)
            {
                controlsVisible = !controlsVisible;
                AnimateShowHide();
            }
            else
                base.HandleCommand(command);
        }

        /// <summary>
        /// Starts true; each toggle command inverts it before AnimateShowHide reads it.
        /// </summary>
        bool controlsVisible = true;
        private void AnimateShowHide()
        {
            var targetAlpha = controlsVisible ? 1f : 0f;
            Core_old.GetValueAnimator().AnimateAlpha(showHideAnimator, null, targetAlpha, showHideAnimationDuration);
        }
    }
}
