/*
 * Fades a GameObject in or out with its CanvasGroup, depending on whether the server connection
 * state is one of a configured list. Awake makes sure a CanvasGroup exists, starts it transparent,
 * subscribes to state changes and applies the current state, and OnDestroy unsubscribes. Init can
 * replace the list and the hidden alpha and applies them straight away.
 */
using System.Collections.Generic;
using IxvoNo.DataTransfer;
using IxvoNo.DTS.Enums;
using IxvoNo.Interfaces;
using IxvoNo.Root;
using UnityEngine;

namespace IxvoNo.uGUIForms
{
    public class ServerStatusObjectSwitcher : MonoBehaviour
    {
        [SerializeField] List<ConnectionState> statesToEnableObject = new List<ConnectionState>() { ConnectionState.Online };
        [SerializeField] float showHideDuration = 0.5f;
        [SerializeField] float visibleAlpha = 1f;
        [SerializeField] float hiddenAlpha;
        IServerConnector serverConnector;
        CanvasGroup canvasGroupOfObject;

        public void Init(List<ConnectionState> statesToEnableObject, float hiddenAlpha)
        {
            this.statesToEnableObject = statesToEnableObject;
            this.hiddenAlpha = hiddenAlpha;
            // Before Awake the connector is still null, so nothing is applied here and Awake
            // applies the state with the new settings.
            if(serverConnector!=null)
                ConnectionState_OnValueChanged(serverConnector.State.Value);
        }

        private void Awake()
        {
            canvasGroupOfObject = GetComponent<CanvasGroup>();
            if (canvasGroupOfObject == null)
                canvasGroupOfObject = gameObject.AddComponent<CanvasGroup>();
            // Starting at zero makes the first change fade in from transparent.
            canvasGroupOfObject.alpha = 0f;
            serverConnector = Root.Root.ServerConnector;
            serverConnector.State.OnValueChanged += ConnectionState_OnValueChanged;
            ConnectionState_OnValueChanged(serverConnector.State.Value);
        }

        

        private void OnDestroy()
        {
            serverConnector.State.OnValueChanged -= ConnectionState_OnValueChanged;
        }


        /// <summary>
        /// If the list is empty, no state matches and the object is always hidden.
        /// </summary>
        private void ConnectionState_OnValueChanged(ConnectionState currentState)
        {
            foreach (var item in statesToEnableObject)
            {
                if (item == currentState)
                {
                    SetVisual(true);
                    return;
                }
            }
            SetVisual(false);
        }



        void SetVisual(bool visible)
        {
            // Input is blocked during the fade, and the object is activated so that it can animate
            // even after being deactivated.
            canvasGroupOfObject.interactable = false;
            gameObject.SetActive(true);
            Core_old.GetValueAnimator().AnimateAlpha(canvasGroupOfObject, null, visible ? visibleAlpha : hiddenAlpha, showHideDuration).Done(() =>
            {
                if (this != null)
                {
                    canvasGroupOfObject.interactable = visible;
                    // A hidden alpha above 0.01, such as 0.3, keeps the object active, dimmed and
                    // non-interactable; at the default 0 it is deactivated.
                    gameObject.SetActive(visible || hiddenAlpha > 0.01f);
                }
            });
        }
    }
}
