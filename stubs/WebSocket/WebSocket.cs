// Stand-in for the Unity WebSocket plugin, handing on to System.Net.WebSockets.ClientWebSocket: binary messages only.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.IO;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

public class WebSocket
{
    private readonly Uri url;
    private readonly ClientWebSocket socket = new ClientWebSocket();
    private readonly CancellationTokenSource cancel = new CancellationTokenSource();
    private readonly ConcurrentQueue<byte[]> received = new ConcurrentQueue<byte[]>();
    private readonly object sendLock = new object();
    private Task sending = Task.CompletedTask;
    private string lastError;
    private volatile bool closing;

    public WebSocket(Uri url)
    {
        this.url = url;
    }

    // Null while the connection is up; the first failure (connecting, sending, receiving, or the server closing) after that.
    public string error
    {
        get { return Volatile.Read(ref lastError); }
    }

    // A coroutine: yields null (one frame) until the connection is made or has failed (then error is set).
    public IEnumerator Connect()
    {
        Task connecting;
        try
        {
            connecting = socket.ConnectAsync(url, cancel.Token);
        }
        catch (Exception e)
        {
            SetError(e.Message);
            yield break;
        }

        while (!connecting.IsCompleted)
        {
            yield return null;
        }

        if (connecting.IsFaulted)
        {
            SetError(connecting.Exception.GetBaseException().Message);
        }
        else if (connecting.IsCanceled)
        {
            SetError("Connecting was cancelled.");
        }
        else
        {
            Task.Run(ReceiveLoop);
        }
    }

    // Sends the bytes as one binary message; messages go out in the order Send was called.
    public void Send(byte[] buffer)
    {
        byte[] message = (byte[])buffer.Clone();
        Queue(() => socket.SendAsync(new ArraySegment<byte>(message), WebSocketMessageType.Binary, true, cancel.Token));
    }

    // The next whole binary message received, or null when none is waiting.
    public byte[] Recv()
    {
        return received.TryDequeue(out byte[] message) ? message : null;
    }

    // Starts the closing handshake; the connection is dropped if the server has not answered within a few seconds.
    public void Close()
    {
        if (closing)
        {
            return;
        }
        closing = true;

        if (socket.State == WebSocketState.None || socket.State == WebSocketState.Connecting)
        {
            cancel.Cancel();
            return;
        }

        Queue(async () =>
        {
            if (socket.State == WebSocketState.Open || socket.State == WebSocketState.CloseReceived)
            {
                await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
            }
        });
        cancel.CancelAfter(TimeSpan.FromSeconds(5));
    }

    private async Task ReceiveLoop()
    {
        byte[] chunk = new byte[64 * 1024];
        MemoryStream message = new MemoryStream();
        try
        {
            while (true)
            {
                WebSocketReceiveResult result = await socket.ReceiveAsync(new ArraySegment<byte>(chunk), cancel.Token);
                if (result.MessageType == WebSocketMessageType.Close)
                {
                    if (!closing)
                    {
                        SetError(string.Format("Connection closed by the server ({0} {1}).", result.CloseStatus, result.CloseStatusDescription));
                        Close();
                    }
                    return;
                }

                message.Write(chunk, 0, result.Count);
                if (result.EndOfMessage)
                {
                    if (result.MessageType == WebSocketMessageType.Binary)
                    {
                        received.Enqueue(message.ToArray());
                    }
                    message.SetLength(0);
                }
            }
        }
        catch (Exception e)
        {
            if (!closing)
            {
                SetError(e.Message);
            }
        }
    }

    // ClientWebSocket takes one send (or close) at a time: each waits for the one before it.
    private void Queue(Func<Task> operation)
    {
        lock (sendLock)
        {
            sending = sending.ContinueWith(async previous =>
            {
                try
                {
                    await operation();
                }
                catch (Exception e)
                {
                    if (!closing)
                    {
                        SetError(e.Message);
                    }
                }
            }, TaskScheduler.Default).Unwrap();
        }
    }

    private void SetError(string message)
    {
        Interlocked.CompareExchange(ref lastError, string.IsNullOrEmpty(message) ? "WebSocket error." : message, null);
    }
}
