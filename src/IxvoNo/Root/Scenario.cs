using IxvoNo.API.Enums;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using IxvoNo.DTS.Exceptions;
using IxvoNo.DTS.Products;
using IxvoNo.RootInterfaces;
using IxvoNo.Utility;
using UnityEngine;
using UnityExtensions.NodeSystem;

namespace IxvoNo.Root
{
    /// <summary>
    /// The legacy start-up that Core_old runs on Start: the UI node gets the document state and the data events, its
    /// callbacks go to the scene's controller (and the scene's controller tells it the selection), the click-through form
    /// behind the forms hands the pointer on the scene to the input system, the background and the welcome screen show,
    /// the application updater checks the version, then the first form (sign-in, with the last signed-in user when there
    /// is one).
    /// </summary>
    public class Scenario : MonoBehaviour, IScenario
    {
        public void Run()
        {
            // The callbacks set in JoinScene belong to the concrete UI node, hence the cast.
            var ui = (NodeSystem.Nodes.UI)Core_old.GetUIRoot();
            ui.ApplyStateController(Core_old.GetDocumentState());
            ui.ApplyDataBankAndLocalizator();
            // The scene is joined before the UI switches and the welcome screen shows, so every
            // callback is in place before a form can raise it.
            JoinScene(ui, NodesController.GetExistingNodeOrCreateNew<NodeSystem.Nodes.SceneController>());
            Core_old.UIController.Switch();
            ui.ShowWelcomeScreen();
            // over the welcome screen the updater compares this version with the server's; an installer made ready to
            // start is offered by the welcome screen's restart dialog, else the first form comes
            Core_old.GetApplicationUpdater().CheckThatMyAppVersionIsRecent()
                .Done(() =>
                {
                    ui.PrepareFirstForm();
                    // If the last signed-in user cannot be read, the sign-in form still shows,
                    // just without a user.
                    Root.Profile.Authentication.GetLastLoggedUserInfo()
                        .Done(user => ui.ShowFirstForm(user))
                        .Fail(_ => ui.ShowFirstForm(null));
                })
                .Fail(() => ui.ShowApplicationRestartDialog());
        }

        private static void JoinScene(NodeSystem.Nodes.UI ui, NodeSystem.Nodes.SceneController scene)
        {
            // This is the one link in the other direction: the scene reports selection changes to
            // the UI.
            scene.OnSelectedProductsChanged = ui.SelectedProductsChanged;
            // the document's products are prepared by the bank (once its update is over) before the scene loads them
            ui.onDocumentOpened = documentId => Core_old.GetRevisionByDocId(documentId).Done(revision => Core_old.GetProductsBank()
                .PrepareProducts(new System.Collections.Generic.List<System.Guid>(IxvoNo.Helpers.DocumentHelper.GetAllReferencedProducts(revision)))
                .Always(() => BelnoMex.Core.SceneController.LoadDocument(revision.data)));
            // Opening no document and closing one both clear the whole scene.
            ui.onNullDocumentOpened = scene.DestroyAll;
            ui.onCloseDocument = scene.DestroyAll;
            ui.onDocumentPropertiesChanged = scene.UpdateDocumentOptions;
            ui.onClearAllArtboardsCommand = scene.ClearAllArtboards;
            ui.onSaveDocument = SaveDocument;
            ui.onProductPlacedOnScene = scene.AddProductToScene;
            ui.onInputEvent = scene.OnInputEvent;
            ui.onSelectedProductRotationChanged = (rotation, deltaRotation) => scene.RotateSelectedGroup(rotation, deltaRotation, true);
            ui.onCopySelectedGroup = scene.CopySelectedGroupAndDrag;
            ui.onDeleteSelectedProducts = scene.DeleteSelectedGroup;
            ui.onGroupDraggableButtonTouch = scene.GroupDraggableButtonTouched;
            ui.onGroupUngroupCommand = scene.GroupUngroup;
            ui.onSetSelectionWidgetsState = scene.SetSelectionWidgetsState;
            ui.onRemoveSelection = scene.RemoveSelection;
            ui.onSceneFloorArtboardNeeded = scene.OnSceneFloorArtboardNeeded;
            ui.onImageUploadRequest = UploadUserImage;
            // Each self-test start takes the bot from LocalResources and points its report at
            // SendSelfTestReport.
            ui.onStartSelfTest = () => Root.LocalResources.GetInstance<SelfTestBot>(null, false).onReportNeededToSend = SendSelfTestReport;
        }

        /// <summary>The bot's report, passed or not, as the test robot's system log to the test results' recipients (a
        /// deferred message: it goes once a user is signed in).</summary>
        private static void SendSelfTestReport(bool passed, string report) =>
            Root.Data.Settings.Get(DTS.Enums.SettingSharedKey.TestResultsRecepients).Done(recipients =>
                Root.Data.MailSender.SendSystemLog(new SystemLogMail(SystemLogMail.LogTypes.SelftTestBotReport, null, null,
                    passed ? "self-test passed" : "self-test failed", recipients, report, new Common.FileWrapper[0])));

        /// <summary>The scene as a new revision of the document, unless it does not differ from the document's last one.</summary>
        private static void SaveDocument(System.Guid documentId, System.Action<ServerError, System.Guid?> onSaved)
        {
            Core_old.GetRevisionByDocId(documentId).Done(saved =>
            {
                var current = BelnoMex.Core.SceneController.GetCurrent();
                // With nothing changed, no revision is written. The caller gets the last
                // revision's id, or null when that is the default revision, so a default revision
                // is never reported as a saved id.
                if (current.ChangesToSave(saved) == RevisionDelta.NoChanges)
                {
                    onSaved(ServerError.ServerResponseIsSuccess, saved.isDefaultRevision ? null : (System.Guid?)(System.Guid)saved.id);
                    return;
                }
                // Stamped in Unix seconds, after the comparison and only when something changed.
                current.saveTimeStampUTC = System.DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                // Needs a signed-in user, since CurrentUserInfo.Value is read; the new revision
                // gets a fresh id.
                var revision = new DocumentRevisionInfo(System.Guid.NewGuid(), Root.Profile.CurrentUserInfo.Value.id, current, false);
                // onSaved is called exactly once on every path; each failure passes a mapped error
                // and a null id.
                Root.Profile.UserDocuments.GetClientIdForNewDocuments()
                    .Done(clientId => Root.Data.Documents.SaveRevision(clientId, documentId, revision)
                        .Done(() => onSaved(ServerError.ServerResponseIsSuccess, (System.Guid)revision.id))
                        .Fail(ex => onSaved(ToServerError(ex), null)))
                    .Fail(ex => onSaved(ToServerError(ex), null));
            }).Fail(ex => onSaved(ToServerError(ex), null));
        }

        /// <summary>The image the user picks in the file dialog, sent to the server and handed on with its id; a file that
        /// is not an image is reported (the UI asks again after the message); a cancelled dialog leaves things as they were.</summary>
        private static void UploadUserImage(System.Action<LocalizationKey> onError, System.Action<System.Guid, Texture2D> onDone)
        {
            Root.FileSystemIO.LoadUserImage()
                .Done(texture =>
                {
                    var image = DTS.Image.Create(texture);
                    // onDone follows Post at once with the id the image was created with, without
                    // waiting for the server's answer.
                    Root.Data.Images.Post(image);
                    onDone(image.id, texture);
                })
                .Fail(ex =>
                {
                    // Only an unreadable image is reported; any other failure, a cancelled dialog
                    // among them, ends with neither callback.
                    if (ex is FailToReadImageException) onError(LocalizationKey.ImageFileUploaderWrongFormatText);
                });
        }

        /// <summary>
        /// A missing document and a lost connection keep their own codes; anything else becomes an
        /// internal error.
        /// </summary>
        private static ServerError ToServerError(System.Exception ex) =>
            ex is NotFoundException ? ServerError.DocumentIdNotFound : ex is DisconnectException ? ServerError.Disconnected : ServerError.InternalError;
    }
}
