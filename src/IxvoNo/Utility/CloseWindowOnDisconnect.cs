/*
 * Watches the server connection state once Init is called; nothing is watched before that. The
 * state is checked immediately, and on every later change. When it is anything other than Stable,
 * the component unsubscribes, sends the UI root to GoToDocument and destroys itself. OnDestroy
 * also unsubscribes, so the handler is removed however the component goes away.
 */
using IxvoNo.Root;
using UnityEngine;

namespace IxvoNo.Utility
{
    public class CloseWindowOnDisconnect : MonoBehaviour
    {
        public void Init()
        {
            Root.Root.ServerConnector.State.OnValueChanged += State_OnValueChanged;
            // Checking the current value at once handles a connection that is already down when
            // Init runs.
            State_OnValueChanged(Root.Root.ServerConnector.State.Value);
        }

        private void State_OnValueChanged(DTS.Enums.ConnectionState state)
        {
            if (state != DTS.Enums.ConnectionState.Stable)
            {
                Root.Root.ServerConnector.State.OnValueChanged -= State_OnValueChanged;
                Core_old.GetUIRoot().GoToDocument();
                // Removes only this component, not its GameObject.
                Destroy(this);
            }
        }

        private void OnDestroy()
        {
            Root.Root.ServerConnector.State.OnValueChanged -= State_OnValueChanged;
        }
    }
}
