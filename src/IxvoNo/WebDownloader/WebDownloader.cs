/*
 * Downloads files over WWW, restarts downloads that stall, and exposes an overall progress value.
 * Each request becomes a WebDownloaderTask held in a list. The component's Update drives every
 * task one step per frame, removes finished ones, and publishes the mean progress of the rest
 * through CurrentDownloadProgress and OnDownloadProgressChanged. A task resolves its promise with
 * the finished WWW, which the public methods turn into bytes or a string. It rejects after an
 * error response or after too many stalled attempts.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using IxvoNo.Common;
using IxvoNo.Common.Promises;
using IxvoNo.RootInterfaces;
using IxvoNo.Common.Extensions;

namespace IxvoNo.WebDownloader
{
    public class WebDownloader : MonoBehaviour, IWebDownloader
    {
        private List<WebDownloaderTask> activeTasks = new List<WebDownloaderTask>();

        /// <summary>
        /// Starts with an empty handler so it can be invoked without a null check.
        /// </summary>
        public event Action OnDownloadProgressChanged = () => { };
        /// <summary>
        /// Null means no download is running; otherwise it holds the mean progress of the active
        /// tasks, from 0 to 1.
        /// </summary>
        public float? CurrentDownloadProgress { get; private set; }

        public IPromise<byte[]> DownloadFileBinary(string fileURL, Action<float> progressCallback = null)
        {
            var deferred = new Deferred<byte[]>();

            DownloadFile(fileURL, progressCallback).Done((www) =>
            {
                deferred.Resolve(www.bytes);
            }).Fail((ex) =>
            {
                deferred.Reject(ex);
            });

            return deferred;
        }

        public IPromise<string> DownloadFileText(string fileURL, Action<float> progressCallback = null)
        {
            var deferred = new Deferred<string>();

            DownloadFile(fileURL, progressCallback).Done((www) =>
            {
                deferred.Resolve(www.bytes.FromBytes());
            }).Fail((ex) =>
            {
                deferred.Reject(ex);
            });

            return deferred;
        }
        
        private IPromise<WWW> DownloadFile(string fileURL, Action<float> progressCallback)
        {
            LogHelper.Collector.LogInfo(this, "download file request received: " + fileURL);

            var task = new WebDownloaderTask(fileURL, progressCallback);
            // Nothing is requested here; the WWW is created on the task's first Update.
            activeTasks.Add(task);

            return task.GetPromise();
        }

        private void Update()
        {
            for (int i = activeTasks.Count - 1; i >= 0; i--)
            {
                var task = activeTasks[i];
                task.Update();

                if (task.IsDone)
                {
                    activeTasks.RemoveAt(i);

                    // When the last task finishes, progress becomes null and listeners are told
                    // once; the averaging below is then skipped.
                    if (activeTasks.Count == 0)
                    {
                        CurrentDownloadProgress = null;
                        OnDownloadProgressChanged();
                    }
                }
            }

            if (activeTasks.Count > 0)
            {
                float progress = 0;

                for (int i = activeTasks.Count - 1; i >= 0; i--)
                {
                    progress += activeTasks[i].ProgressNormalized;
                }

                // Finished tasks are already removed, so two running tasks at 0.2 and 0.6 report
                // 0.4.
                CurrentDownloadProgress = progress / activeTasks.Count;
                OnDownloadProgressChanged();
            }
        }
    }

    public class WebDownloaderTask
    {
        private string fileURL;
        private Action<float> progressCallback;

        private Deferred<WWW> deferred;

        /// <summary>
        /// Counts attempts restarted after stalling. Reaching
        /// Data.Defaults.WebDownloaderAttemptsCount rejects the task.
        /// </summary>
        private int failAttempsCount;

        private WWW www;
        private DateTime deathTime;
        private DateTime updateProgressTime;
        private float progressNormalized;

        public bool IsDone { get; private set; }
        /// <summary>
        /// Every assignment, including the reset to 0 on each restart, is forwarded to the caller's
        /// progress callback.
        /// </summary>
        public float ProgressNormalized
        {
            get
            {
                return progressNormalized;
            }
            private set
            {
                progressNormalized = value;

                if (progressCallback != null)
                {
                    progressCallback(value);
                }
            }
        }

        public WebDownloaderTask(string fileURL, Action<float> progressCallback)
        {
            this.fileURL = fileURL;
            this.progressCallback = progressCallback;

            IsDone = false;
            ProgressNormalized = 0;

            deferred = new Deferred<WWW>();
            // IsDone is set through the promise on both success and failure, and that flag is what
            // lets WebDownloader drop the task.
            deferred.Always(() => 
            { 
                IsDone = true;
            });
            deferred.Done((www) =>
            {
                ProgressNormalized = 1;
            });
            deferred.Fail(()=> 
            { 
                ProgressNormalized = 0;
            });
        }

        public IPromise<WWW> GetPromise()
        {
            return deferred;
        }

        public void Update()
        {
            // Checked first, so a task that has used up its attempts is rejected instead of
            // restarting again.
            if (failAttempsCount >= Data.Defaults.WebDownloaderAttemptsCount)
            {
                deferred.Reject();
                return;
            }

            // Starts or restarts the request with both timers reset; this frame does nothing else.
            if (www == null)
            {
                www = new WWW(fileURL);
                ProgressNormalized = 0;

                ResetDeathTime();
                ResetUpdateProgressTime();

                return;
            }

            if (www.isDone)
            {
                // An empty error string means success. Any error text rejects at once without
                // using the retry attempts.
                if (string.IsNullOrEmpty(www.error))
                {
                    deferred.Resolve(www);
                    return;
                }
                else
                {
                    Debug.LogWarningFormat("downloading file {0} returned error {1}", fileURL, www.error);
                    deferred.Reject();
                    return;
                }
            }

            // Progress is sampled only every WebDownloaderProgressUpdateInterval seconds. Only a
            // rise in progress pushes the stall deadline back, so the timeout counts from the last
            // time progress grew. Frames that sample progress return before the stall check.
            if (DateTime.UtcNow > updateProgressTime)
            {
                var progress = www.progress;

                if (progress > ProgressNormalized)
                {
                    ProgressNormalized = progress;
                    ResetDeathTime();
                }

                ResetUpdateProgressTime();

                return;
            }

            // No progress before the deadline counts as a stall: the request is dropped and the
            // next Update starts a new one.
            if (DateTime.UtcNow > deathTime)
            {
                failAttempsCount++;
                www = null;
            }
        }

        private void ResetDeathTime()
        {
            deathTime = DateTime.UtcNow.AddSeconds(Data.Defaults.WebDownloaderTimeoutForRestart);
        }

        private void ResetUpdateProgressTime()
        {
            updateProgressTime = DateTime.UtcNow.AddSeconds(Data.Defaults.WebDownloaderProgressUpdateInterval);
        }
    }
}
