/*
 * Combines the progress of product downloads, web downloads and server sync into one nullable busy
 * value, and keeps the app running in the background while that value is set. Start subscribes
 * every change event of those sources to one handler, and OnDestroy removes the subscriptions.
 * Each event recomputes and stores the value, raises OnBusyProgressChanged and updates
 * Application.runInBackground.
 */
using UnityEngine;
using System;
using IxvoNo.RootInterfaces;
using IxvoNo.Root;

namespace IxvoNo.Common
{
    public class BusyStatesAggregator : MonoBehaviour, IBusyStatesAggregator
    {
        /// <summary>
        /// Starts with an empty handler, so the event can be raised without a null check.
        /// </summary>
        public event Action<float?> OnBusyProgressChanged = x => { };

        private float? busyProgress = null;
        private IxvoNo.Interfaces.IServerAPIMonitor serverAPIMonitor;
        private IWebDownloader webDownloader;
        private IProductsBank productsBank;
        
        /// <summary>
        /// Starts false, so an idle update before any busy one changes nothing.
        /// </summary>
        private bool preventSleep;

        public float? GetBusyProgress()
        {
            return busyProgress;
        }

        void Start()
        {
            serverAPIMonitor = Root.Root.ServerConnector.APIMonitor;
            webDownloader = Core_old.GetWebDownloader();
            productsBank = Core_old.GetProductsBank();
           
            serverAPIMonitor.IsBusy.OnValueChanged += SomeDownloadProgressChanged;
            serverAPIMonitor.SyncProgress.OnValueChanged += SomeDownloadProgressChanged;
            webDownloader.OnDownloadProgressChanged += SomeDownloadProgressChanged;
            productsBank.DownloadProgress.OnValueChanged += SomeDownloadProgressChanged;
        }

        void OnDestroy()
        {
            serverAPIMonitor.IsBusy.OnValueChanged -= SomeDownloadProgressChanged;
            serverAPIMonitor.SyncProgress.OnValueChanged -= SomeDownloadProgressChanged;
            webDownloader.OnDownloadProgressChanged -= SomeDownloadProgressChanged;
            productsBank.DownloadProgress.OnValueChanged -= SomeDownloadProgressChanged;
        }
        /// <summary>
        /// The float and bool overloads let progress events and IsBusy events share one handler;
        /// both ignore the argument and recompute from every source.
        /// </summary>
        private void SomeDownloadProgressChanged(float a)
        {
            SomeDownloadProgressChanged();
        }
        private void SomeDownloadProgressChanged(bool a)
        {
            SomeDownloadProgressChanged();
        }
        private void SomeDownloadProgressChanged()
        {
            busyProgress = GetCurrentProgress();
            float? progress = GetCurrentProgress();
            OnBusyProgressChanged(progress);
            UpdatePreventSleepMode(progress.HasValue);
        }

        /// <summary>
        /// Sources are checked in priority order: product download first, then web download, then
        /// server sync only while IsBusy is true. A product value of 0.999 or more counts as
        /// finished. So 1.0 with a web download at 0.4 yields 0.4, and with nothing else running it
        /// yields null.
        /// </summary>
        private float? GetCurrentProgress()
        {
            // Currents are "null" if there is no downloading occurs
            float? productsProgress = productsBank.DownloadProgress.Value;
            if (productsProgress >= 0.999f) productsProgress = null;
            
            if(productsProgress == null)
                productsProgress = webDownloader.CurrentDownloadProgress;

            if (productsProgress == null && serverAPIMonitor.IsBusy.Value) 
                productsProgress = serverAPIMonitor.SyncProgress.Value;
            
            return productsProgress;
        }

        /// <summary>
        /// Background running is switched on at once. Switching it off waits three seconds and
        /// rechecks the field, so turning busy again within that window keeps it on. In the editor
        /// or in external renderer mode it stays on even when idle.
        /// </summary>
        private void UpdatePreventSleepMode(bool preventSleep)
        {
            if(this.preventSleep != preventSleep)
            {
                this.preventSleep = preventSleep;
                if (this.preventSleep || Application.isEditor || Root.Root.ClientConfig.externalRendererMode)
                {
                    Application.runInBackground = true;
                }
                else
                {
                    // We are hesitating to switch off prevent sleeping mode too early
                    IxvoNo.Common.Timers.Timers.Wait(3f).Done(() => {
                        if (!this.preventSleep)
                        {
                            Application.runInBackground = false;
                        }
                    });
                }
            }
        }
    }
}
