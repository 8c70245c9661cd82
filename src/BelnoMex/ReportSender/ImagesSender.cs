/*
 * Turns an image from the ScreenshotEditor form into an emailed screenshot or a PDF summary
 * report, and can keep a request-quote copy for a later send. On submit, SendImages captures the
 * image and passes it to SendCameraView, which builds a ScreenshotMail, adds the office region and
 * calls SendScreenshot. SendScreenshot reads the report settings, then collects projection images,
 * parts and the team logo in sequence before picking a mail to send. Both Send overloads report
 * through HandleSendImagesResponse, which clears the UI busy flag and may offer the request-quote
 * dialog that leads to SendRequestQuote.
 */
using IxvoNo.Common.Promises;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using UnityEngine;
using IxvoNo;
using IxvoNo.Root;
using System.Collections.Generic;
using IxvoNo.Utility;
using IxvoNo.Common.Serialization;
using System;
using IxvoNo.DTS.Exceptions;
using IxvoNo.DataTransfer;
using IxvoNo.NodeSystem.Nodes;
using IxvoNo.uGUIForms;
using IxvoNo.Common;
using IxvoNo.Configuration;
using BelnoMex.Common;
using UnityExtensions.NodeSystem;

namespace BelnoMex.ReportSender
{
    using UI = IxvoNo.NodeSystem.Nodes.UI;
    using Document = IxvoNo.uGUIForms.Document;

    public class ImagesSender : MonoBehaviour
    {
        /// <summary>
        /// AddProjectionImageIfNeeded matches each letter against the first letter of a
        /// CameraShotType name. This default is used when the ProjectionsToInclude setting is
        /// missing or could not be read.
        /// </summary>
        private const string defaultProjections = "TLRFB";

        /// <summary>
        /// SendScreenshot sets this only when request-quote recipients are configured. While it is
        /// non-null, a successful normal send offers the request-quote dialog instead of the sent
        /// notification; SendRequestQuote sends it and clears it.
        /// </summary>
        private SummaryReportMail? requestQuoteData;

        public void SendImages(Action onExit, Vector2 teamLogoScreenSize, Guid documentRevisionId)
        {
            UI uiNode = NodesController.GetExistingNode<UI>();
            SceneController sceneController = NodesController.GetExistingNode<SceneController>();

            // Selection widgets are hidden and screenshot mode is turned on before the editor
            // opens; the cancel path and the capture's Always handler turn screenshot mode off
            // again.
            uiNode.onSetSelectionWidgetsState(false);
            sceneController.ScreenshotModeChanged(true);

            uiNode.ShowForm<ScreenshotEditor>(form =>
                form.Initialize(teamLogoScreenSize,
                    callbacks =>
                    {
                        // Cancel path: leaves screenshot mode, lets the caller clean up, then
                        // tells the form another form may open.
                        sceneController.ScreenshotModeChanged(false);
                        onExit();
                        callbacks.ProcessedAndOpenAnotherForm();
                    },
                    uiNode.UploadImageRequest,
                    (data, callbacks) =>
                    {
                        // Submit path: onExit runs before the capture, while screenshot mode stays
                        // on until the capture promise settles in Always below.
                        onExit();
                        string name = NodesController.GetExistingNode<StateNode>().Name;

                        IxvoNo.Root.Root.CameraController.GetImage(
                                name,
                                data,
                                false)
                            .Done(file =>
                            {
                                // A custom-perspective shot becomes a camera-view job; any other
                                // projection is a plain 3D screenshot, which is what allows the
                                // PDF summary path later.
                                ExternalRendererJobType renderType = data.projectionType.HasFlag(CameraShotType.CustomPerspective)
                                    ? ExternalRendererJobType.CameraView
                                    : ExternalRendererJobType.Screenshot3D;
                                ExternalRendererData renderData = IxvoNo.Root.Root.CameraController.GetExternalRendererData(IxvoNo.Root.Root.Profile.CurrentTeamInfo.Value.logoId, documentRevisionId, renderType);
                                SendCameraView(file, renderData);
                            })
                            .Always(() =>
                            {
                                sceneController.ScreenshotModeChanged(false);
                            });

                        // Runs right after the capture starts, without waiting for it to finish.
                        callbacks.ProcessedAndOpenAnotherForm();
                    }));
        }

        public void SendRequestQuote()
        {
            // With no stored report, the error is logged and nothing is sent, so the busy flag is
            // not set.
            if (requestQuoteData == null)
            {
                LogHelper.Collector.LogError(this, "trying to send request quote, but request data is null");
                return;
            }

            NodesController.GetExistingNode<UI>().IsPdfBusy = true;

            // Uses the SummaryReportMail overload with isRequestQuote true, so success shows no
            // notification or dialog; clearing the field afterwards means each stored copy is sent
            // once.
            Send(requestQuoteData.Value, true);
            requestQuoteData = null;
        }

        private void SendCameraView(FileWrapper imageFile, ExternalRendererData externalRendererData)
        {
            // True only when TestTools settings exist in the local cache and have the copy flag
            // enabled.
            bool saveScreenshotsCopyToAppFolder = IxvoNo.Root.Root.LocalCache.Typed.TryLoad(out TestTools testTools) &&
                                                  testTools.saveScreenshotsCopyToAppFolder;

            string documentName = NodesController.GetExistingNode<StateNode>().Name;

            // An empty state-node name falls back to the localized Untitled label.
            if (string.IsNullOrEmpty(documentName)) documentName = Core_old.GetLocalization().Localize(LocalizationKey.Untitled);

            var screenshotMail = new ScreenshotMail
            {
                sender = Core_old.GetLocalization().Localize(LocalizationKey.EmailSetupHeaderText),
                subject = Core_old.GetLocalization().Localize(LocalizationKey.EmailSetupSubjectText),
                bodyText = Core_old.GetLocalization().Localize(LocalizationKey.EmailSetupMessageText),
                documentName = documentName,
                imageFile = imageFile,
                saveScreenshotCopyToAppFolder = saveScreenshotsCopyToAppFolder,
                useExternalRenderer = externalRendererData.externalRendererJobType == ExternalRendererJobType.CameraView,
                externalRendererData = externalRendererData
            };

            // Looks up the current user's office region; on success it is appended to the subject,
            // so a subject S and region X give "S; REGION CODE: X". SendScreenshot runs in Always,
            // so a failed lookup still sends the mail without the tag.
            IxvoNo.Root.Root.Data.Users.GetMetaData(IxvoNo.Root.Root.Profile.CurrentUserInfo.Value.id, UserMetaDataKey.OfficeRegion
                ).Done(regionCode =>
                {
                   screenshotMail.subject += "; REGION CODE: " + regionCode;
                })
                .Always(() =>
                {
                    SendScreenshot(screenshotMail);
                });
        }

        private void SendScreenshot(ScreenshotMail screenshotMail)
        {
            // Starts as a copy of the screenshot mail's text fields and is filled in by the
            // callbacks below; the lambdas capture this one local struct, so all their assignments
            // land on it.
            SummaryReportMail summaryReportMail = new SummaryReportMail
            {
                sender = screenshotMail.sender,
                subject = screenshotMail.subject,
                bodyText = screenshotMail.bodyText,
                documentName = screenshotMail.documentName,
                saveScreenshotCopyToAppFolder = screenshotMail.saveScreenshotCopyToAppFolder
            };

            // The busy flag stays set until one of the HandleSendImagesResponse overloads clears
            // it, on success or failure.
            NodesController.GetExistingNode<UI>().IsPdfBusy = true;

            IxvoNo.Root.Root.Profile.SummaryReport.GetActiveSettings()
                .Done(summaryReportSettings =>
                {
                    Dictionary<(Guid productId, Guid? productOptionId, string productOptionValue), ushort> productsList;
                    // Parts are counted only when the summary page is shown; otherwise the empty
                    // map gives GetParts nothing to build.
                    if (summaryReportSettings.ShowSummaryPage)
                        productsList = NodesController.GetExistingNode<SceneController>().GetDocumentProductsAndOptionsCount();
                    else
                        productsList = new Dictionary<(Guid productId, Guid? productOptionId, string productOptionValue), ushort>();

                    List<FileWrapper> imageFiles = new List<FileWrapper>();

                    // The 3D capture comes first in the image list, ahead of any projection
                    // images.
                    if (summaryReportSettings.ShowImage3D)
                        imageFiles.Add(screenshotMail.imageFile);

                    string projectionsToInclude=null;

                    // A NotFoundException means the setting is unset, so the default letters are
                    // used. Any other error is only logged and leaves null, which the Always step
                    // below also replaces with the default.
                    IxvoNo.Root.Root.Data.Settings.Get(SettingPrivateKey.ProjectionsToInclude).Done(_projectionsToInclude=> projectionsToInclude = _projectionsToInclude).Fail( ex =>{
                        if (ex is NotFoundException)
                        {
                            projectionsToInclude = defaultProjections;
                            return;
                        }
                        LogHelper.Collector.LogException(ex);                        
                    } ).Always(() =>
                    {
                        // With 2D images off, the empty string skips every projection; with 2D on
                        // and no value read, the default "TLRFB" is used.
                        if (!summaryReportSettings.ShowImage2D)
                            projectionsToInclude = "";
                        else if ( projectionsToInclude==null)
                            projectionsToInclude = defaultProjections;

                        // Each projection waits for the previous promise, so selected images are
                        // appended in this order: TopDown, LeftDown, RightDown, FrontDown,
                        // BackDown, BirdEye. With the default letters, the 'b' also matches
                        // BirdEye, so all six are taken. After that the grid mode is reset and the
                        // part list is built.
                        Deferred.Resolved().Then(() => AddProjectionImageIfNeeded(screenshotMail.documentName, imageFiles, projectionsToInclude, CameraShotType.TopDown)).Then(() => AddProjectionImageIfNeeded(screenshotMail.documentName, imageFiles, projectionsToInclude, CameraShotType.LeftDown)).Then(() => AddProjectionImageIfNeeded(screenshotMail.documentName, imageFiles, projectionsToInclude, CameraShotType.RightDown)).Then(() => AddProjectionImageIfNeeded(screenshotMail.documentName, imageFiles, projectionsToInclude, CameraShotType.FrontDown)).Then(() => AddProjectionImageIfNeeded(screenshotMail.documentName, imageFiles, projectionsToInclude, CameraShotType.BackDown)).Then(() => AddProjectionImageIfNeeded(screenshotMail.documentName, imageFiles, projectionsToInclude, CameraShotType.BirdEye)).Done(() =>
                        {
                            // Runs once every selected projection has been captured.
                            SceneController sc = NodesController.GetExistingNode<SceneController>();
                            sc.SetManualGridVisibleModeForScreenshot(null);
                        }).Then(() => GetParts(productsList).Done(parts => summaryReportMail.parts = parts)).Done(() =>
                        {
                            // The team logo is fetched last. A failure here, or earlier in the
                            // projection or parts chain, is logged and reported as a send error.
                            IxvoNo.Root.Root.Profile.GetCurrentTeamLogo().Done(logo =>
                            {
                                // Starts from the default localization and replaces each summary
                                // table label with its localized text.
                                SummaryReportMail.Localization localization = SummaryReportMail.Localization.Default;
                                localization.YourExhibitionDesignTranslation =
                                    Core_old.GetLocalization().Localize(LocalizationKey.SummaryYourExhibitionDesignLabelText);
                                localization.ItemTranslation =
                                    Core_old.GetLocalization().Localize(LocalizationKey.SummaryItemLabel);
                                localization.CodeTranslation =
                                    Core_old.GetLocalization().Localize(LocalizationKey.SummaryCodeLabel);
                                localization.WeightTranslation =
                                    Core_old.GetLocalization().Localize(LocalizationKey.SummaryWeightLabel);
                                localization.QuantityTranslation =
                                    Core_old.GetLocalization().Localize(LocalizationKey.SummaryQuantityLabel);
                                localization.CostTranslation =
                                    Core_old.GetLocalization().Localize(LocalizationKey.SummaryCostLabel);
                                localization.TotalTranslation =
                                    Core_old.GetLocalization().Localize(LocalizationKey.SummaryTotalLabel);

                                summaryReportMail.showTitlePage = summaryReportSettings.ShowTitlePage;
                                summaryReportMail.showPricesPage = summaryReportSettings.ShowSummaryPage;
                                // The images page is shown when either 2D or 3D images are
                                // enabled.
                                summaryReportMail.showImagesPage = summaryReportSettings.ShowImage2D ||
                                                                   summaryReportSettings.ShowImage3D;
                                summaryReportMail.teamId = IxvoNo.Root.Root.Profile.CurrentTeamInfo.Value.id;
                                summaryReportMail.teamLogo = logo;
                                summaryReportMail.pricesFormat = summaryReportSettings.PricesFormat;
                                summaryReportMail.weightsFormat = summaryReportSettings.WeightsFormat;
                                // Imperial sizes are used only when the measurement unit is feet.
                                summaryReportMail.useImperialSizes = BelnoMex.Core.MetaController.GetMeasurementUnit() == MeasurementUnits.Feet;
                                summaryReportMail.imageFiles = imageFiles.ToArray();
                                summaryReportMail.localization = localization;
                                // On this path the summary report is marked for the external
                                // renderer and reuses the renderer data from the camera capture.
                                summaryReportMail.useExternalRenderer = true;
                                summaryReportMail.externalRendererData = screenshotMail.externalRendererData;

                                // Runs after every field above is set, so a stored request-quote
                                // copy already carries the images, parts and logo.
                                IxvoNo.Root.Root.Data.Settings.Get(SettingPrivateKey.RequestQuoteEmailRecipients)
                                    .Done(requestQuoteEmailRecipients =>
                                    {
                                        if (!string.IsNullOrEmpty(requestQuoteEmailRecipients))
                                        {
                                            // Assigning the struct makes an independent copy, so
                                            // the new recipients and texts do not change
                                            // summaryReportMail.
                                            SummaryReportMail requestQuoteMail = summaryReportMail;
                                            requestQuoteMail.recipients = requestQuoteEmailRecipients;
                                            requestQuoteMail.sender =
                                                Core_old.GetLocalization().Localize(LocalizationKey
                                                    .RequestQuoteEmailSetupHeaderText);
                                            requestQuoteMail.subject =
                                                Core_old.GetLocalization().Localize(LocalizationKey
                                                    .RequestQuoteEmailSetupSubjectText);
                                            requestQuoteMail.bodyText =
                                                Core_old.GetLocalization()
                                                    .Localize(LocalizationKey.RequestQuoteEmailSetupMessageText);
                                            requestQuoteData = requestQuoteMail;
                                        }
                                    }).Always(() =>
                                    {
                                        // In PDF mode the summary report is sent unless the
                                        // capture was a camera view; in all other cases the plain
                                        // screenshot mail is sent. This runs even if reading the
                                        // recipients fails.
                                        if (summaryReportSettings.PDFModeEnabled &&
                                            screenshotMail.externalRendererData.externalRendererJobType !=
                                            ExternalRendererJobType.CameraView)
                                            Send(summaryReportMail, false);
                                        else
                                            Send(screenshotMail, false);
                                    });
                            }).Fail(ex => { LogHelper.Collector.LogException(ex); HandleSendImagesResponse(ex, false); });
                        }).Fail(ex => { LogHelper.Collector.LogException(ex); HandleSendImagesResponse(ex, false); });
                    });
                }).Fail(ex => { LogHelper.Collector.LogException(ex); HandleSendImagesResponse(ex, false); });
        }

        /// <summary>
        /// On success isPdf is false, which selects the screenshot-sent message; failures go to the
        /// exception overload.
        /// </summary>
        private void Send(ScreenshotMail mail, bool isRequestQuote)
        {
            IxvoNo.Root.Root.Data.MailSender.SendScreenshot(mail).Done(() =>
            {
                HandleSendImagesResponse(isRequestQuote, false);
            }).Fail(ex =>
            {
                HandleSendImagesResponse(ex, isRequestQuote);
            });
        }

        /// <summary>
        /// Used for both the first send and the request-quote send; on success isPdf is true.
        /// </summary>
        private void Send(SummaryReportMail mail, bool isRequestQuote)
        {
            IxvoNo.Root.Root.Data.MailSender.SendSummaryReport(mail).Done(() =>
            {
                HandleSendImagesResponse(isRequestQuote, true);
            }).Fail(ex =>
            {
                HandleSendImagesResponse(ex, isRequestQuote);
            });
        }

        /// <summary>
        /// Success handler: clears the busy flag. After a normal send it shows the request-quote
        /// dialog if a copy is stored, otherwise a notification with the user's email address;
        /// after a request-quote send it shows nothing.
        /// </summary>
        private void HandleSendImagesResponse(bool isRequestQuoteResult, bool isPdf)
        {

            UI uiNode = NodesController.GetExistingNode<UI>();

            uiNode.IsPdfBusy = false;

            if (!isRequestQuoteResult)
            {
                if (requestQuoteData != null)
                    uiNode.ExecuteOnFormWhenItAppears<Document>(documentForm => documentForm.ShowRequestQuoteDialogue());
                else
                {
                    string eMail = IxvoNo.Root.Root.Profile.CurrentUserInfo.Value.eMail;

                    // A summary report picks DocumentPdfSubmitMessage; a screenshot mail picks
                    // DocumentScreenshotsSubmitMessage.
                    LocalizationKey sentKey = isPdf ? LocalizationKey.DocumentPdfSubmitMessage : LocalizationKey.DocumentScreenshotsSubmitMessage;

                    uiNode.ExecuteOnFormWhenItAppears<PopupMessage>(msgForm => msgForm.ShowNotification(sentKey, eMail));
                }
            }
        }

        /// <summary>
        /// Clears the busy flag. A DisconnectException shows the Disconnected error; any other
        /// exception is logged and shown as a generic server error.
        /// </summary>
        private void HandleSendImagesResponse(Exception ex, bool isRequestQuoteResult)
        {
            UI uiNode = NodesController.GetExistingNode<UI>();
            uiNode.IsPdfBusy = false;

            if (ex is DisconnectException)
                uiNode.ExecuteOnFormWhenItAppears<PopupMessage>(msgForm => msgForm.ShowError(IxvoNo.API.Enums.ServerError.Disconnected));
            else
            {
                Debug.LogError($"error sending screenshot: {ex.Message}");
                uiNode.ShowMessage(IxvoNo.API.Enums.ServerError.Other);
            }
        }

        /// <summary>
        /// Adds one projection image when the selection contains its letter, matched
        /// case-insensitively against the first letter of the enum name; for example, TopDown gives
        /// 't', which matches "TLRFB". A failed capture rejects the returned promise, which sends
        /// SendScreenshot's chain to its error handler.
        /// </summary>
        private IPromise AddProjectionImageIfNeeded(string imageName, List<FileWrapper> imagesFilesList, string imagesToAdd, CameraShotType projectionType)
        {
            char c = projectionType.ToString().ToLower()[0];
            if (imagesToAdd != null && imagesToAdd.ToLower().IndexOf(c) >= 0)
            {
                return GetImage(imageName, projectionType)
                    .Done(imagesFilesList.Add);
            }

            // A null string, or one without the letter, skips the capture with an already resolved
            // promise.
            return Deferred.Resolved();
        }

        /// <summary>
        /// Captures one projection with the user's saved artboard overlay; the pooled deferred is
        /// rejected if either the metadata load or the capture fails.
        /// </summary>
        private static IPromise<FileWrapper> GetImage(string imageName, CameraShotType projectionType)
        {
            Deferred<FileWrapper> deferred = Deferred<FileWrapper>.GetFromPool();

            GuidSerializable currentUserId = IxvoNo.Root.Root.Profile.CurrentUserInfo.Value.id;

            IxvoNo.Root.Root.Data.Users.GetMetaData(currentUserId, UserMetaDataKey.WorkboardState)
                .Done(artboardStateJson =>
                {
                    // The stored WorkboardState value is converted into an ArtboardState, and only
                    // its elements on the Ignore layer are passed as the overlay.
                    ArtboardState prevUserArtboardState = (ArtboardState)artboardStateJson;

                    List<IxvoNo.DTS.Products.ArtboardElement> toolsList =
                        prevUserArtboardState.GetElements().FindAll(x => x.layer == IxvoNo.DTS.Products.ArtboardElement.Layer.Ignore);

                    SceneController sc = NodesController.GetExistingNode<SceneController>();
                    
                    // Screenshot mode is on only during this capture and is turned off in Always,
                    // whether the capture succeeds or fails.
                    sc.ScreenshotModeChanged(true);

                    // Zero top and bottom padding; the current team's logo id and the client
                    // config watermark are passed with the shot.
                    CameraShotSettings data = new CameraShotSettings
                    {
                        projectionType = projectionType,
                        paddingTopNormalized = 0f,
                        paddingBottomNormalized = 0.0f,
                        overlay = toolsList,
                        teamLogoId = IxvoNo.Root.Root.Profile.CurrentTeamInfo.Value.logoId,
                        watermark = IxvoNo.Root.Root.ClientConfig.screenshotConfig.watermark
                    };

                    IxvoNo.Root.Root.CameraController.GetImage(imageName, data, false)
                        .Done(texture => deferred.Resolve(texture))
                        .Fail(ex =>
                        {
                            deferred.Reject(ex);
                        })
                        .Always(() =>
                        {
                            sc.ScreenshotModeChanged(false);
                        });

                })
                .Fail(ex =>
                {
                    deferred.Reject(ex);
                });

            return deferred;
        }

        /// <summary>
        /// Builds one PartInfo per product and option key, with the key's count as the quantity.
        /// Plain products with no option id wait for a thumbnail, while the others are added at
        /// once, so the array order can differ from the dictionary order.
        /// </summary>
        private IPromise<SummaryReportMail.PartInfo[]> GetParts(Dictionary<(Guid productId, Guid? productOptionId, string productOptionValue), ushort> productsAndOptionsList)
        {
            List<SummaryReportMail.PartInfo> output = new List<SummaryReportMail.PartInfo>();
            List<IPromise> promises = new List<IPromise>();

            foreach (var productOption in productsAndOptionsList)
            {
                // partInfo is declared inside the loop, so each thumbnail callback fills in and
                // adds its own part.
                SummaryReportMail.PartInfo partInfo = new SummaryReportMail.PartInfo
                {
                    productId = productOption.Key.productId,
                    productOptionId = productOption.Key.productOptionId,
                    productOptionValue = productOption.Key.productOptionValue,
                    quantity = productOption.Value
                };

                if (partInfo.productOptionId == null)
                {
                    IPromise<Texture2D> iconPromise = Core_old.GetProductsBank().GetProductThumbnail(partInfo.productId);

                    iconPromise.Done(texture =>
                    {
                        partInfo.icon = texture;
                    });
                    iconPromise.Fail(ex =>
                    {
                        LogHelper.Collector.LogException(ex);
                    });
                    // Added in Always, so a part is kept without an icon when its thumbnail fails;
                    // the failure is only logged.
                    iconPromise.Always(() =>
                    {
                        output.Add(partInfo);
                    });

                    promises.Add(iconPromise);
                }
                else
                {
                    output.Add(partInfo);
                }
            }

            Deferred<SummaryReportMail.PartInfo[]> result = Deferred<SummaryReportMail.PartInfo[]>.GetFromPool();

            // The result resolves with the parts gathered so far once every thumbnail promise has
            // settled; this method does not reject it.
            Deferred.All(promises).Always(() =>
            {
                result.Resolve(output.ToArray());
            });

            return result;
        }
    }
}
