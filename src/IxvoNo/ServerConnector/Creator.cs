/*
 * Opens one connected socket component per call and races the connection against a timer set from
 * the server config, so the returned promise settles exactly once: with the socket, with a
 * TimeoutException, or with the connection error. TryCreateSocket picks the socket type for the
 * platform, adds it to this GameObject and runs it. CreateConnectedSocket then rejects any socket
 * that finished running but is not connected. A socket that fails, or that connects only after the
 * timeout has fired, is destroyed. The last-server flag is copied from each new socket so callers
 * can tell when the address list has run out.
 */
using System;
using IxvoNo.API;
using IxvoNo.Common.Promises;
using IxvoNo.Common.StatefulEvent;
using IxvoNo.Configuration;
using UnityEngine;

namespace IxvoNo.ServerConnector
{
    public class Creator : MonoBehaviour
    {
        /// <summary>
        /// Holds false until the first attempt, then takes the flag of the socket most recently
        /// started.
        /// </summary>
        private readonly StatefulEventInt<bool> lastServerInAddressesListReached = StatefulEventInt.Create(false);

        public IStatefulEvent<bool> LastServerInAddressesListReached
        {
            get { return lastServerInAddressesListReached; }
        }

        public IPromise<SocketBase> CreateOne(ServerConfig serverConfig, int attemptNumber, TestTools testTools)
        {
            var promise = Deferred<SocketBase>.GetFromPool();
            // Both the timer and the connection callbacks read this flag. Whichever runs first
            // sets it and settles the promise, and the later one is ignored.
            var completed = false;

            var waitingPromise = Common.Timers.Timers.Wait(serverConfig.waitForConnectionMaxTime);
            waitingPromise.Done(() =>
            {
                if (!completed)
                {
                    completed = true;
                    promise.Reject(new TimeoutException(string.Format("connection timeout (attempt number:{0})", attemptNumber)));    
                }
            });

            var connectionPromise = CreateConnectedSocket(serverConfig, attemptNumber, testTools);
            connectionPromise.Done(socket =>
            {
                if (!completed)
                {
                    completed = true;
                    promise.Resolve(socket);    
                }
                else
                {
                    // The connection finished after the timeout had already rejected the caller,
                    // so nothing holds this socket and it is destroyed here rather than left
                    // running.
                    socket.Destroy();
                }
            })
                .Fail(ex =>
                {
                    if (!completed)
                    {
                        completed = true;
                        promise.Reject(ex);
                    }
                });

            return promise;
        }

        private IPromise<SocketBase> CreateConnectedSocket(ServerConfig serverConfig, int attemptNumber,
            TestTools testTools)
        {
            var promise = Deferred<SocketBase>.GetFromPool();
            var creationPromise = TryCreateSocket(attemptNumber, serverConfig, testTools);

            creationPromise.Done(socket =>
            {
                // Finishing Run is not enough: a socket that completed but is not connected is
                // still rejected.
                if (socket.Connected)
                    promise.Resolve(socket);
                else
                    promise.Reject(new Exception("can't connect to server for some reason"));
            }).Fail(ex => { promise.Reject(ex); });

            return promise;
        }

        private IPromise<SocketBase> TryCreateSocket(int attemptNumber, ServerConfig serverConfig, TestTools testTools)
        {
            SocketBase socket = null;
            var result = Deferred<SocketBase>.GetFromPool();

            try
            {
                // SocketWeb is used on WebGL, in the editor when the test tools force it, and in
                // macOS builds when the config asks for it. Every other case gets SocketNet.
                if (Application.platform == RuntimePlatform.WebGLPlayer)
                {
                    socket = gameObject.AddComponent<SocketWeb>();
                }
                else if (Application.isEditor &&
                         testTools.forceUseWebSocketInEditor)
                {
                    socket = gameObject.AddComponent<SocketWeb>();
                }
                else if (Application.platform == RuntimePlatform.OSXPlayer &&
                         serverConfig.useWebSocketInMacBuild)
                {
                    socket = gameObject.AddComponent<SocketWeb>();
                }
                else
                {
                    socket = gameObject.AddComponent<SocketNet>();
                }

                socket.Run(serverConfig, attemptNumber, testTools)
                    .Done(() => { result.Resolve(socket); })
                    .Fail(ex => { result.Reject(ex); });

                // This is read just after Run is started, not when it completes, so it reflects
                // the socket's state at that moment.
                lastServerInAddressesListReached.Set(socket.LastServerInAddressesListReached);
            }
            catch (Exception ex)
            {
                result.Reject(ex);
            }

            // Covers both Run failures and thrown exceptions. If AddComponent itself threw, socket
            // is still null and nothing is destroyed.
            result.Fail(ex =>
            {
                if (socket != null)
                    socket.Destroy();
            });

            return result;
        }
    }
}
