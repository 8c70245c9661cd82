/*
 * Shows info and error notifications anchored at the bottom centre of the screen, on the
 * popup-notification layer. Initialize creates one InfoMessage and one ErrorMessage control and
 * subscribes ShowError to the server connector's message exceptions. OnDestroy removes that
 * subscription. Both controls get the same TryGetLock/ReleaseLock pair, so they share one flag
 * that lets only one of them claim the display at a time. Mail messages are fetched by id, each is
 * shown as a notification and then deleted from the message store.
 */
using System;
using IxvoNo.Data.Enums;
using IxvoNo.uGUIForms.Controls;
using IxvoNo.Attributes.LocalResources;
using IxvoNo.DTS;
using static IxvoNo.DTS.Inbox;
using IxvoNo.Common.Promises;
using IxvoNo.DTS.Enums;
using IxvoNo.DTS.Exceptions;
using IxvoNo.Helpers;
using IxvoNo.Interfaces;
using IxvoNo.Root;
using UnityEngine;
using UnityEngine.Events;
using UnityExtensions.Extensions;

namespace IxvoNo.uGUIForms
{
    [ResourcesPath("UI/Forms/PopupMessage")]
    public class PopupMessage : Base
    {
        public override UILayers myUILayer => UILayers.PopupNotifications;

        public override bool IgnoreHideAllForms => true;

        private InfoMessage infoMessage;
        private ErrorMessage errorMessage;
        /// <summary>
        /// Shared by both notification controls through TryGetLock/ReleaseLock; true while one of
        /// them holds the display.
        /// </summary>
        private bool lockMessagesAppearance;

        private IServerConnector serverConnector;

        /// <summary>
        /// Must run before any ShowNotification or ShowError call, because the notification fields
        /// and the connector subscription are set here. The returned promise is already resolved.
        /// </summary>
        public IPromise Initialize()
        {
            infoMessage = AddNotification<InfoMessage>();
            errorMessage = AddNotification<ErrorMessage>();

            serverConnector = Root.Root.ServerConnector;
            serverConnector.OnMessageException += ShowError;

            return new Deferred().Resolve();
        }

        #region Notifications

        public void CheckMailAndShowMessages()
        {
            // Fetches the ids of all messages and passes them to ShowMessagesAndDelete once the
            // promise completes.
            Root.Root.Data.Messages.GetAll(true)
                .Done(ShowMessagesAndDelete);
        }

        private void ShowMessagesAndDelete(Guid[] messageIds)
        {
            // Each id is looked up separately, and each message is shown when its own lookup
            // completes.
            foreach (Guid messageId in messageIds)
            {
                Root.Root.Data.Messages.GetById(messageId)
                    .Done(ShowMessageAndDelete);
            }
        }

        private void ShowMessageAndDelete(Message message)
        {
            // The message is deleted only after its text has been passed to the info notification.
            ShowNotification(message.text);
            Root.Root.Data.Messages.Delete(message.id);
        }

        public void ShowNotification(string message, params object[] args)
        {
            infoMessage.Show(message, args);
        }

        public void ShowNotification(LocalizationKey message, params object[] args)
        {
            infoMessage.Show(message, args);
        }

        public void ShowError(API.Enums.ServerError error)
        {
            errorMessage.Show(error);
        }

        public void ShowError(Exception ex)
        {
            if (ex is DisconnectException)
            {
                // Disconnect will close ProductEditor - no need to show such error
                return;
            }

            // Any other exception is turned into localized text before it is displayed.
            errorMessage.Show(ExceptionsLocalizator.ExceptionToText(ex));
        }

        public void ShowError(LocalizationKey error, params object[] args)
        {
            errorMessage.Show(error, args);
        }

        private T AddNotification<T>() where T : Notification
        {
            T notification = InstantiateControl<T>(Canvas.transform);
            // Every notification is anchored at the lower centre, offset by the default
            // round-button offset.
            notification.GetComponent<RectTransform>().SetAnchor
            (Anchor.LowerCenter, Data.Defaults.RoundButtonOffset);
            notification.Initialize(TryGetLock, ReleaseLock);

            return notification;
        }

        /// <summary>
        /// A test-and-set: the first caller gets true, and every later caller gets false until
        /// ReleaseLock clears the flag.
        /// </summary>
        private bool TryGetLock()
        {
            if (lockMessagesAppearance)
                return false;

            lockMessagesAppearance = true;
            return true;
        }

        private void ReleaseLock()
        {
            lockMessagesAppearance = false;
        }

        #endregion Notifications

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Without this, the connector would keep calling ShowError on a destroyed form.
            serverConnector.OnMessageException -= ShowError;
        }
    }
}
