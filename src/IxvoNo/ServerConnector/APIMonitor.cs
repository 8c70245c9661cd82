using System;
using IxvoNo.Common.StatefulEvent;
using IxvoNo.Interfaces;

namespace IxvoNo.ServerConnector
{
    /// <summary>
    /// Watches the connector's traffic: busy while requests wait for their answers or deferred messages are being sent;
    /// the sync progress is the share of the deferred queue sent since it last started to fill.
    /// </summary>
    public class APIMonitor : IServerAPIMonitor
    {
        private readonly ServerConnector serverConnector;
        private readonly DeferredSender deferredSender;
        private readonly StatefulEventInt<bool> isBusy = StatefulEventInt.Create(false);
        private readonly StatefulEventInt<float> syncProgress = StatefulEventInt.Create(1f);
        private int deferredQueuePeak;

        public IStatefulEvent<bool> IsBusy => isBusy;
        public IStatefulEvent<float> SyncProgress => syncProgress;

        public APIMonitor(ServerConnector serverConnector, DeferredSender deferredSender)
        {
            this.serverConnector = serverConnector;
            this.deferredSender = deferredSender;
            serverConnector.TransmitQueue.OnValueChanged += _ => Refresh();
            deferredSender.TransmitQueue.OnValueChanged += _ => Refresh();
            deferredSender.IsSendingData.OnValueChanged += _ => Refresh();
            // Seeds both values, because the handlers above fire only on later changes.
            Refresh();
        }

        public string GetInfo()
        {
            return $"requests waiting: {serverConnector.TransmitQueue.Value}, deferred: {deferredSender.TransmitQueue.Value}, busy: {isBusy.Value}, sync: {syncProgress.Value:P0}";
        }

        private void Refresh()
        {
            int deferred = deferredSender.TransmitQueue.Value;
            // The peak resets to zero once the queue is empty, so the next fill starts a fresh
            // progress run.
            deferredQueuePeak = deferred == 0 ? 0 : Math.Max(deferredQueuePeak, deferred);
            // An empty queue reports full progress and avoids dividing by zero. With a peak of 8
            // and 6 still queued, progress is 1 - 6/8 = 0.25.
            syncProgress.Set(deferredQueuePeak == 0 ? 1f : 1f - (float)deferred / deferredQueuePeak);
            isBusy.Set(serverConnector.TransmitQueue.Value > 0 || deferredSender.IsSendingData.Value);
        }
    }
}
