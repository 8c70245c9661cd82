#if UNITY_EDITOR

using System;
using IxvoNo.Common.Promises;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using IxvoNo.DTS.Exceptions;
using IxvoNo.Root;
using IxvoNo.RootRuntime.UI.FormOfferAndProject;
using UnityEngine;
using UnityTools.Runtime.StatefulEvent;

namespace IxvoNo.NodeSystem
{
    public class ExternalRendererBehaviour : MonoBehaviour
    {
        private const string IdleStatusText = "waiting...";
        
        private StatefulEventInt<string, long> status = StatefulEventInt.Create(IdleStatusText).Add(StatefulEventInt.Create(0L));

        public IStatefulEvent<string, long> Status => status;

        private Func<Guid, IPromise> loadDocumentByRevisionId;
        
        private ExternalRendererJobRequest? requestWeWorkingOn = null;
        private Image? workResult = null;

        private void Update()
        {
            if (status.Value1 == IdleStatusText)
            {
                if (Root.Root.ServerConnector.State.Value == ConnectionState.Offline)
                {
                    this.status.SetValues("connecting to server...", DateTime.UtcNow.Ticks);
                    Root.Root.ServerConnector.API.ExternalRendererLogin("external_renderer_login_here")
                        .Fail(Debug.LogException)
                        .Always(() => this.status.SetValues(IdleStatusText, DateTime.UtcNow.Ticks));
                }
                else if (Root.Root.ServerConnector.State.Value == ConnectionState.Connected &&
                         requestWeWorkingOn is null && workResult is null && Root.Root.ServerConnector.NewExternalRendererJobRequestAvailable.Value)
                {
                    this.status.SetValues("requesting new job...", DateTime.UtcNow.Ticks);
                    Root.Root.ServerConnector.API.ExternalRendererJobRequest()
                        .Done(jobRequest => { requestWeWorkingOn = jobRequest; })
                        .Fail(ex =>
                        {
                            if (ex is NotFoundException)
                            {
                                Root.Root.ServerConnector.API.ForceSendExternalRendererPing();
                            }
                            else
                            {
                                Debug.LogException(ex);
                            }
                        })
                        .Always(() => this.status.SetValues(IdleStatusText, DateTime.UtcNow.Ticks));
                }
                else if (requestWeWorkingOn is not null && workResult is null && ShouldSkipRendering(requestWeWorkingOn.Value))
                {
                    this.status.SetValues("uploading job result back to server...", DateTime.UtcNow.Ticks);
                    Root.Root.ServerConnector.API
                        .ExternalRendererJobResponse(requestWeWorkingOn.Value.jobId, false, default)
                        .Done(() => { requestWeWorkingOn = null; })
                        .Fail(Debug.LogException)
                        .Always(() => this.status.SetValues(IdleStatusText, DateTime.UtcNow.Ticks));
                }
                else if (requestWeWorkingOn is not null && workResult is null && !ShouldSkipRendering(requestWeWorkingOn.Value))
                {
                    this.status.SetValues("rendering the job...", DateTime.UtcNow.Ticks);
                    this.loadDocumentByRevisionId.Invoke(requestWeWorkingOn.Value.externalRendererData.documentRevisionId)
                        .Then(() => Root.Root.CameraController.GetFile(requestWeWorkingOn.Value.externalRendererData, jobProgress => this.status.SetValues($"rendering the job:\n{jobProgress}", DateTime.UtcNow.Ticks))
                            .Done(file => { workResult = Image.Create(file); }))
                        .Fail(ex =>
                        {
                            Debug.LogException(ex);
                            workResult = Image.Create(Root.Root.ClientConfig.brandLogoTexture);
                        })
                        .Always(() => this.status.SetValues(IdleStatusText, DateTime.UtcNow.Ticks));
                }
                else if (Root.Root.ServerConnector.State.Value == ConnectionState.Connected
                         && requestWeWorkingOn is not null && workResult is not null)
                {
                    this.status.SetValues("uploading job result back to server...", DateTime.UtcNow.Ticks);
                    Root.Root.ServerConnector.API.ExternalRendererJobResponse(requestWeWorkingOn.Value.jobId, true, workResult.Value)
                        .Done(() =>
                        {
                            requestWeWorkingOn = null;
                            workResult = null;
                        })
                        .Fail(Debug.LogException)
                        .Always(() => this.status.SetValues(IdleStatusText, DateTime.UtcNow.Ticks));
                }
                else if (DateTime.UtcNow.Ticks > status.Value2 + TimeSpan.FromSeconds(5).Ticks)
                {
                    this.status.SetValues("ping...", DateTime.UtcNow.Ticks);
                    Root.Root.ServerConnector.API.ForceSendExternalRendererPing()
                        .Fail(Debug.LogException)
                        .Always(() => this.status.SetValues(IdleStatusText, DateTime.UtcNow.Ticks));
                }
            }
        }

        private bool ShouldSkipRendering(ExternalRendererJobRequest jobRequest)
        {
            return jobRequest.externalRendererData.externalRendererJobType switch
            {
                ExternalRendererJobType.ScreenshotRevision => Root.Root.ClientConfig.screenshotConfig
                    .externalRendererSkipsRendering,
                ExternalRendererJobType.VideoRecordRevision => Root.Root.ClientConfig.videoRecordConfig
                    .externalRendererSkipsRendering,
                _ => false
            };
        }

        public void SetDocumentLoader(Func<Guid, IPromise> loadDocumentByRevisionId)
        {
            this.loadDocumentByRevisionId = loadDocumentByRevisionId;
        }
    }
}

#endif
