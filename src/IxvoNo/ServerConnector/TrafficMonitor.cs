/*
 * Tracks packet and byte counts for a connection session and turns them into two signals: when a
 * ping is due and when the link looks timed out. The connector calls Run with the server settings
 * and then reports each sent and received packet. Each report updates totals and counters, records
 * when the sent and received counts fell out of step, and pushes the next ping time back. Update
 * runs every frame and raises TimeForPing and TimeoutSymptom from those times. About once per
 * second it also recomputes the speeds shown by GetStatisticInfo.
 */
using System;
using IxvoNo.Common.StatefulEvent;
using IxvoNo.Configuration;
using UnityEngine;

namespace IxvoNo.ServerConnector
{
    public class TrafficMonitor : MonoBehaviour
    {
        #region Nested types

        #endregion

        #region Public events

        #endregion

        #region Public event accessors

        public IStatefulEvent<uint> PacketsReceived
        {
            get { return packetsReceived; }
        }

        public IStatefulEvent<uint> PacketsSent
        {
            get { return packetsSent; }
        }

        public IStatefulEvent<bool> TimeForPing
        {
            get { return timeForPing; }
        }

        public IStatefulEvent<bool> TimeoutSymptom
        {
            get { return timeoutSymptom; }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Run must come before any notify call, because ResetNextPingTime reads serverConfig. It
        /// clears every counter, so each session starts from zero.
        /// </summary>
        public void Run(ServerConfig serverConfig)
        {
            this.serverConfig = serverConfig;
            packetsSyncLostTimeUTC = null;
            lastPacketReceivedTimeUTC = DateTime.UtcNow;
            packetsSent.Set(0);
            packetsReceived.Set(0);
            timeForPing.Set(false);
            timeoutSymptom.Set(false);
            totalBytesReceived = 0;
            totalBytesSent = 0;
            lastSecondReceived = 0;
            lastSecondSent = 0;
            lastSecondUpdateTime = 0;
            ResetNextPingTime();
            working = true;
        }

        public void Stop()
        {
            working = false;
        }

        public void NotifyAboutPacketSent(uint size)
        {
            totalBytesSent += size;
            lastSecondSent += size;
            packetsSent.Set(packetsSent.Value + 1);
            UpdateSyncInfo();
        }

        public void NotifyAboutPacketReceived(uint size)
        {
            totalBytesReceived += size;
            lastSecondReceived += size;
            packetsReceived.Set(packetsReceived.Value + 1);
            lastPacketReceivedTimeUTC = DateTime.UtcNow;
            UpdateSyncInfo();
        }

        public void NotifyAboutPingPacketSent()
        {
            ResetNextPingTime();
        }

        public string GetStatisticInfo()
        {
            // Totals are shown as whole kilobytes by integer division, so 1500 bytes reads as 1
            // Kb. Speeds come from the last completed window of one second or more.
            return
                string.Format(
                              "TX: {0:#,##0} Kb ({1:0.0} bps, {2} pkts)",
                              totalBytesSent/1024,
                              sendingSpeed,
                              PacketsSent.Value)
                + Environment.NewLine +
                string.Format(
                              "RX: {0:#,##0} Kb ({1:0.0} bps, {2} pkts)",
                              totalBytesReceived/1024,
                              receivingSpeed,
                              PacketsReceived.Value);
        }

        private void Update()
        {
            // Becomes true once secondsBetweenPings pass with no packet traffic, because every
            // notify call moves nextPingTime forward. While stopped it is set to false on every
            // frame.
            timeForPing.Set(working && nextPingTime < DateTime.UtcNow);

            bool timeoutSymptomNewValue = false;
            if (working && packetsSyncLostTimeUTC.HasValue)
            {
                DateTime packetsSyncLostTimeUTCValue = packetsSyncLostTimeUTC.Value;
                // With a timeout of T seconds there are two limits. The first is T past the later
                // of the last receipt and the loss of sync, so each received packet restarts the
                // wait. The second is a hard cap of 8T from the loss of sync, which fires even
                // while packets keep arriving without the counts matching. For T = 5, five silent
                // seconds or 40 seconds out of sync raise the symptom.
                timeoutSymptomNewValue =
                    (lastPacketReceivedTimeUTC > packetsSyncLostTimeUTCValue ? lastPacketReceivedTimeUTC : packetsSyncLostTimeUTCValue).AddSeconds(serverConfig.secondsWaitBeforeTimeoutEvent)
                    < DateTime.UtcNow
                    || packetsSyncLostTimeUTCValue.AddSeconds(serverConfig.secondsWaitBeforeTimeoutEvent * outOfSyncHardCapMultiplier)
                    < DateTime.UtcNow;
            }
            timeoutSymptom.Set(timeoutSymptomNewValue);

            if (working)
            {
                lastSecondUpdateTime += Time.unscaledDeltaTime;
                // Bytes are summed over at least one second of unscaled time and divided by the
                // real elapsed span: 3000 bytes over 1.2 s give 2500 bytes per second.
                if (lastSecondUpdateTime >= 1.0f)
                {
                    receivingSpeed = lastSecondReceived/lastSecondUpdateTime;
                    sendingSpeed = lastSecondSent/lastSecondUpdateTime;
                    lastSecondReceived = 0;
                    lastSecondSent = 0;
                    lastSecondUpdateTime = 0.0f;
                }
            }
        }

        private void UpdateSyncInfo()
        {
            // Equal sent and received packet counts mean in sync and clear the mark. Only the
            // first mismatch is stamped and later ones don't move it, so the hard cap in Update
            // measures from the start of the mismatch.
            if (PacketsReceived.Value == PacketsSent.Value)
                packetsSyncLostTimeUTC = null;
            else if (packetsSyncLostTimeUTC == null)
                packetsSyncLostTimeUTC = DateTime.UtcNow;
            ResetNextPingTime();
        }

        private void ResetNextPingTime()
        {
            nextPingTime = DateTime.UtcNow.AddSeconds(serverConfig.secondsBetweenPings);
        }
        #endregion

        #region ServerConnector data and properties

        private readonly StatefulEventInt<uint> packetsReceived = StatefulEventInt.Create((uint) 0);
        private readonly StatefulEventInt<uint> packetsSent = StatefulEventInt.Create((uint) 0);
        private readonly StatefulEventInt<bool> timeForPing = StatefulEventInt.Create(false);
        private readonly StatefulEventInt<bool> timeoutSymptom = StatefulEventInt.Create(false);

        #endregion

        #region Non-public data and properties

        private ServerConfig serverConfig;
        private const float outOfSyncHardCapMultiplier = 8f;
        private bool working;
        private DateTime? packetsSyncLostTimeUTC;
        private DateTime lastPacketReceivedTimeUTC;
        private float receivingSpeed;
        private float sendingSpeed;
        private ulong totalBytesReceived;
        private ulong totalBytesSent;
        private ulong lastSecondReceived;
        private ulong lastSecondSent;
        private float lastSecondUpdateTime;
        private DateTime nextPingTime;
        #endregion
    }
}
