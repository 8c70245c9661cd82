/*
 * Base for windows whose lifecycle is a strict state machine from Awaken through open, show,
 * focus, hide and destroy, throwing on any transition the table does not allow. The generic
 * subclass starts each open cycle by storing init data and an instance id. SetVisible passes
 * through Showing and Showed, or Hiding and Shot, around the promise from the base SetVisible.
 * Focus changes arrive through ProcessFocusChange. Subclasses react in OnWindowStateChanged and
 * ask to be closed through CloseThisWindow, which raises OnCloseCommand for whoever listens.
 */
using System;
using IxvoNo.DTS.Enums;
using IxvoNo.Interfaces;
using UnityEngine;
using UnityTools.Runtime.Promises;

namespace IxvoNo.FenleLin.UI
{
    public abstract class WindowBase : ElementBase
    {
        #region from config
        [SerializeField] bool clearPreviousStackOnOpen;
        [SerializeField] WindowType windowType;
        #endregion

        /// <summary>
        /// Shared by all windows; set once through SetRequirements, and a second call throws.
        /// </summary>
        static IWindowsOverlay overlay;
        protected static IWindowsOverlay Overlay => overlay;
        public static void SetRequirements(IWindowsOverlay overlay)
        {
            if (WindowBase.overlay != null)
                throw new System.InvalidOperationException();

            WindowBase.overlay = overlay;
        }

        public bool ClearPreviousStackOnOpen => clearPreviousStackOnOpen;
        public WindowType WindowType => windowType;

        WindowState currentWindowState;
        public WindowState CurrentWindowState => currentWindowState;

        /// <summary>
        /// Assigned by SetInitData in the generic subclass before the OpenStarted transition.
        /// </summary>
        protected Guid instanceId;
        public Guid InstanceId => instanceId;

        protected sealed override void Awake()
        {
            base.Awake();
            SetNewWindowState(WindowState.Awaken);
        }

        private void OnDestroy()
        {
            // Set directly rather than through SetNewWindowState, so destruction is recorded from
            // whatever state the window is in.
            currentWindowState = WindowState.Destroyed;
            OnWindowStateChanged(WindowState.Destroyed);
        }

        protected void SetNewWindowState(WindowState newWindowState)
        {
            if (IsTransitionAllowed(newWindowState) == false)
                throw new System.InvalidOperationException($"Window {name} state transition from {currentWindowState} to {newWindowState} is not allowed");

            currentWindowState = newWindowState;
            OnWindowStateChanged(newWindowState);
        }

        protected virtual void OnWindowStateChanged(WindowState newWindowState) { }

        public void ProcessFocusChange(bool focused)
        {
            // From Showed only Focused is allowed, and Focused only leads to Unfocused, so sending
            // the same focus value twice throws.
            SetNewWindowState(focused ? WindowState.Focused : WindowState.Unfocused);
        }

        /// <summary>
        /// Starts with an empty handler so raising it needs no null check.
        /// </summary>
        public event Action<WindowBase> OnCloseCommand = (window) => { };

        public override IPromise SetVisible(bool visible)
        {
            if (visible)
            {
                // An Unfocused window counts as already shown, so showing it again resolves
                // without a state change.
                if (currentWindowState == WindowState.Unfocused)
                    return Deferred.Resolved();

                SetNewWindowState(WindowState.Showing);
                // Showed is set in the Always callback, after the base promise settles.
                return base.SetVisible(true)
                    .Always(() =>
                    {
                        SetNewWindowState(WindowState.Showed);
                    });
            }
            else
            {
                // Hiding twice, or hiding a window that is already Shot, resolves without a new
                // transition.
                if (currentWindowState == WindowState.Shot || currentWindowState == WindowState.Hiding)
                    return Deferred.Resolved();

                // Hiding is allowed only from Showed or Unfocused, so hiding a Focused window
                // throws.
                SetNewWindowState(WindowState.Hiding);
                return base.SetVisible(false)
                    .Always(() =>
                    {
                        SetNewWindowState(WindowState.Shot);
                    });
            }
        }

        protected void CloseThisWindow()
        {
            OnCloseCommand(this);
        }

        private bool IsTransitionAllowed(WindowState newWindowState)
        {
            // A normal cycle is Awaken, OpenStarted, Showing, Showed, Focused, Unfocused, Hiding,
            // Shot, and then either OpenStarted to reopen or Destroyed; any other target returns
            // false and SetNewWindowState throws.
            switch (currentWindowState)
            {
                case WindowState.Invalid:
                    return newWindowState == WindowState.Awaken;

                case WindowState.Awaken:
                    return newWindowState == WindowState.OpenStarted;

                case WindowState.OpenStarted:
                    return newWindowState == WindowState.Showing;

                case WindowState.Showing:
                    return newWindowState == WindowState.Showed;

                case WindowState.Showed:
                    return newWindowState == WindowState.Focused
                        || newWindowState == WindowState.Hiding;

                case WindowState.Focused:
                    return newWindowState == WindowState.Unfocused;

                case WindowState.Unfocused:
                    return newWindowState == WindowState.Focused
                        || newWindowState == WindowState.Hiding;

                case WindowState.Hiding:
                    return newWindowState == WindowState.Shot;

                case WindowState.Shot:
                    return newWindowState == WindowState.OpenStarted
                        || newWindowState == WindowState.Destroyed;

                default:
                    return false;
            }
        }
    }

    public abstract class WindowBase<T> : WindowBase
    {
        /// <summary>
        /// Stored before the OpenStarted transition, so OnWindowStateChanged handlers for that
        /// state can already read it.
        /// </summary>
        protected T initData;

        public void SetInitData(T initData, Guid instanceId)
        {
            this.instanceId = instanceId;
            this.initData = initData;

            // Allowed only from Awaken or Shot, so a window opens either fresh or only after being
            // fully hidden.
            SetNewWindowState(WindowState.OpenStarted);
        }
    }
}
