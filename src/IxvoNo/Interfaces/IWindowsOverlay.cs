/*
 * Declares the contract for a screen overlay of UI controls. Every nested element kind can show or
 * hide itself through a promise, and the specialised kinds add a click event or an observable
 * value that code can also set directly. The overlay hands out named instances of these elements
 * by screen position and can hide them all at once.
 */
using System;
using IxvoNo.Common;
using IxvoNo.DTS.Enums;
using UnityTools.Runtime.Promises;
using UnityTools.Runtime.StatefulEvent;

namespace IxvoNo.Interfaces
{
    public interface IWindowsOverlay
    {
        /// <summary>
        /// Returns a promise instead of void, so callers can chain work after hiding finishes.
        /// </summary>
        IPromise HideAll();

        public interface IElement
        {
            IPromise SetVisible(bool visible);
        }

        public interface IButton : IElement
        {
            event Action OnClick;
        }

        public interface IToggle : IElement
        {
            IStatefulEvent<bool> State { get; }
            /// <summary>
            /// State is read-only for observers, so changes made from code go through SetState.
            /// </summary>
            void SetState(bool state);
        }

        /// <summary>
        /// The Enum constraint limits switchers to enum values, such as CollectionStyle and
        /// ExternalRendererJobType below.
        /// </summary>
        public interface IEnumSwitcher<T> : IElement where T : Enum
        {
            IStatefulEvent<T> SelectedValue { get; }
            void SetValue(T value);
        }

        public interface IServerConnectionStateWidget : IElement
        {
            void SetMinimumRequirements(ConnectionState minimumRequirements);
        }
        
        public interface ISearchByTextInputField : IElement
        {
            /// <summary>
            /// Observers read typed input from UserInput, and SetText writes text from code.
            /// </summary>
            IStatefulEvent<string> UserInput { get; }
            void SetText(string text);
        }
        
        IServerConnectionStateWidget ServerConnectionStateWidgetForMainMenu { get; }
        IServerConnectionStateWidget ServerConnectionStateWidgetBottomCenter { get; }
        IServerConnectionStateWidget ServerConnectionStateWidgetBottomRight { get; }
        IButton MainMenuButton { get; }
        IButton CreateNewDocumentButton { get; }
        ISearchByTextInputField SearchByTextInputField { get; }
        IEnumSwitcher<CollectionStyle> CollectionStyleSwitcher { get; }
        IButton CancelButtonBottomCenter { get; }
        IToggle DeleteWidgetBottomCenter { get; }
        IToggle SelectMoveWidgetBottomCenter { get; }
        IButton MoveSelectedButtonBottomCenter { get; }
        IButton CancelMoveButtonBottomCenter { get; }
        IButton DeleteButtonBottomRight { get; }
        IButton DeleteButtonCollectionHeaderListLayout { get; }
        IEnumSwitcher<ExternalRendererJobType> ExternalRendererJobTypeSwitcher { get; }
    }
}
