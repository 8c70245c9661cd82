/*
 * Keeps a disk-backed queue of message bodies and sends them to the server one at a time while the
 * connection is authenticated. Enqueue writes each body to the local cache under a unique name and
 * appends that name to a persisted index. SendNextNow replays the head entry as a DeferredMessage,
 * and the outcome decides whether the head is removed. A success, or an AlreadyExistsException,
 * removes it. Any other failure removes it only if the connection is still authenticated, so
 * entries that failed through a lost connection are retried later. TransmitQueue mirrors the index
 * length, and IsSendingData prevents two sends from running at once.
 */
using System;
using System.Collections.Generic;
using IxvoNo.API.Messages;
using IxvoNo.Common;
using IxvoNo.Common.StatefulEvent;
using IxvoNo.DTS.Enums;
using IxvoNo.Interfaces;
using UnityEngine;

namespace IxvoNo.ServerConnector
{
    public class DeferredSender : MonoBehaviour
    {


        private readonly StatefulEventInt<int> transmitQueue = StatefulEventInt.Create(0);
        private readonly StatefulEventInt<bool> isSendingData = StatefulEventInt.Create(false);

        private ServerConnector serverConnector;
        private ILocalCache localCache;
        private QueueIndex queueIndex;

        public IStatefulEvent<int> TransmitQueue { get { return transmitQueue; } }
        public IStatefulEvent<bool> IsSendingData { get { return isSendingData; } }

        public void Init(ServerConnector serverConnector, ILocalCache localCache)
        {
            this.serverConnector = serverConnector;
            this.localCache = localCache;

            // Restores the index saved by an earlier run so queued messages survive a restart. If
            // nothing is stored, an empty index is used.
            if(!localCache.Typed.TryLoad(out queueIndex))
            {
                queueIndex =new QueueIndex();
            }

            transmitQueue.Set(queueIndex.QueueLength);

            serverConnector.State.OnValueChanged += ConnectionState_OnValueChanged;
            // Applies the current state right away, so a loaded queue starts sending if the
            // connection is already authenticated.
            ConnectionState_OnValueChanged(serverConnector.State.Value);

        }

        private void ConnectionState_OnValueChanged(ConnectionState state)
        {
            if (state == ConnectionState.Authenticated)
            {
                TrySendNext();
            }
            else
            {
                // Clearing the flag lets the next authentication resend the head entry, which is
                // still in the index.
                isSendingData.Set(false);
            }
        }

        private void TrySendNext()
        {
            if (isSendingData.Value)
            {
                return;
            }

            if (serverConnector.State.Value != ConnectionState.Authenticated)
            {
                return;
            }

            // GetNextFileName reads the first list element, so it must not run on an empty queue.
            if (queueIndex.QueueLength == 0)
            {
                return;
            }


            SendNextNow();
        }

        private void SendNextNow()
        {
            isSendingData.Set(true);
            var currentFileName = queueIndex.GetNextFileName();

            DeferredMessage message;
            if (!TryGetMessage(currentFileName, out message))
            {
                NextMessageFail(new Exception("fail to load deferred message from file " + currentFileName));
            }
            else
            {
                serverConnector.SendNow(message);
                message.Promise.Done(NextMessageSuccess);
                message.Promise.Fail((ex) =>
                {
                    // The server already has this message, which counts as delivered.
                    if (ex is DTS.Exceptions.AlreadyExistsException)
                    {
                        NextMessageSuccess();
                    }
                    else
                    {
                        NextMessageFail(ex);
                    }
                });
            }
        }

        public void Enqueue(BaseMessage deferredMessage)
        {
            var fileName = GenerateFileName(deferredMessage);

            // The body is saved before the index is persisted, so a reloaded index only lists
            // names whose body save has already run.
            queueIndex.Add(fileName);
            localCache.Custom.Save(fileName, deferredMessage.Request.GetRawContent());
            localCache.Typed.Save(queueIndex);

            transmitQueue.Set(queueIndex.QueueLength);

            if (!isSendingData.Value)
            {
                TrySendNext();
            }
        }

        private bool TryGetMessage(string fileName, out DeferredMessage message)
        {
            byte[] bytes;
            if (localCache.Custom.TryLoad(fileName, out bytes))
            {
                message = new DeferredMessage(bytes);
                return true;
            }

            message = null;
            return false;
        }

        private void NextMessageSuccess()
        {
            RemoveNextMessage();

            isSendingData.Set(false);
            TrySendNext();
        }

        private void NextMessageFail(Exception ex)
        {
            // While still authenticated, the failure did not come from a lost connection, so the
            // entry is dropped and logged instead of retried. Otherwise it stays at the head for
            // the next authentication.
            if (serverConnector.State.Value == ConnectionState.Authenticated)
            {
                RemoveNextMessage();
                LogHelper.Collector.LogException(ex);
            }

            isSendingData.Set(false);
            TrySendNext();
        }

        private void RemoveNextMessage()
        {
            var currentFileName = queueIndex.GetNextFileName();
            localCache.Custom.Delete(currentFileName);
            queueIndex.RemoveNext();

            localCache.Typed.Save(queueIndex);
            transmitQueue.Set(queueIndex.QueueLength);
        }

        private static string GenerateFileName(BaseMessage message)
        {
            // The GUID keeps names unique even when two messages share an opCode.
            return string.Format("deferred_{0}_{1}", message.Request.opCode, Guid.NewGuid());
        }

        /// <summary>
        /// Stored through the local cache's typed storage. List order is send order: new names are
        /// appended at the end and the head is taken from index 0.
        /// </summary>
        [Serializable]
        private class QueueIndex
        {
            [SerializeField]
            private List<string> fileNames = new List<string>();

            public int QueueLength { get { return fileNames.Count; } }

            public string GetNextFileName()
            {
                return fileNames[0];
            }

            public void Add(string fileName)
            {
                fileNames.Add(fileName);
            }

            public void RemoveNext()
            {
                fileNames.RemoveAt(0);
            }


        }
    }
}
