/*
 * Unity overlay that draws a box at the bottom of the screen showing the relay's traffic
 * statistics, the connector state with the reconnect countdown and allowed IP families, and the
 * API monitor info. ServerConnector adds it to its own game object when the test setting asks for
 * it, and it reads everything each frame from the Relay and ServerConnector there.
 */
using System;
using IxvoNo.DTS.Enums;
using UnityEngine;

namespace IxvoNo.ServerConnector
{
    [RequireComponent(typeof(Relay))]
    [RequireComponent(typeof(ServerConnector))]
    public class ServerConnectorDebugger : MonoBehaviour
    {
        /// <summary>
        /// Factor applied to the GUI matrix; larger values make the overlay text bigger.
        /// </summary>
        [SerializeField] private float guiScale = 3f;
        [SerializeField] private float boxHeight = 80;
        
        private Relay relay;
        private ServerConnector serverConnector;

        private void Awake()
        {
            relay = GetComponent<Relay>();
            serverConnector = GetComponent<ServerConnector>();
        }

        private void OnGUI()
        {
            // Screen size is divided by the scale because the scaled matrix multiplies everything
            // back; at 1920x1080 and scale 3 the box is 384 wide at x 128 and y 280 in a 640x360
            // space.
            float screenWidth = Screen.width / guiScale;
            float screenHeight = Screen.height / guiScale;
            GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, Vector3.one * guiScale);
            GUI.Box(new Rect(screenWidth * 0.2f, screenHeight - boxHeight, screenWidth * 0.6f, boxHeight), GetText());
            // Resetting the matrix keeps other OnGUI drawing unscaled.
            GUI.matrix = Matrix4x4.identity;
        }
        
        private string GetText()
        {
            var statisticInfo = relay == null ? "no connection" : relay.TrafficMonitorInfo;
            
            var socketState = $"state: {serverConnector.State.Value}";
            if (serverConnector.State.Value == ConnectionState.None)
            {
                // Time left until Update may reconnect; shown with one decimal and negative once
                // the moment has passed.
                TimeSpan timeUntilReconnect = serverConnector.GetNextTryConnectTime() - DateTime.UtcNow;
                socketState = $"{socketState} (next attempt in {timeUntilReconnect.TotalSeconds:0.0}s)";
            }
            socketState = $"{socketState} ({serverConnector.GetAllowedNetworkProtocols()})";
            
            var debuggerInfo = $"{serverConnector.GetAPIMonitorInfo()}";
            
            return $"{statisticInfo}{Environment.NewLine}{socketState}{Environment.NewLine}{debuggerInfo}";
        }
    }
}
