// A web socket on the stand-in server's port: the client's binary messages are read as one byte stream,
// and each answer goes back as one binary message.
using System;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace IxvoNo.Server
{
    public class WebSocketStream : Stream
    {
        private readonly System.Net.WebSockets.WebSocket socket;
        private byte[] pending = Array.Empty<byte>();
        private int pendingOffset;

        private WebSocketStream(System.Net.WebSockets.WebSocket socket) { this.socket = socket; }

        /// <summary>A connection that opens with an HTTP upgrade becomes a web socket; any other stays as it is, but a
        /// plain HTTP GET is answered with the file at its path (or 404) and gives null; one that opens with a TLS
        /// handshake is served the same way inside TLS with the certificate.</summary>
        public static async Task<Stream> AcceptIfWebSocket(Stream stream, Func<string, byte[]> files, X509Certificate2 certificate, CancellationToken cancel)
        {
            var first = new byte[4];
            int read = 0;
            while (read < first.Length)
            {
                int n = await stream.ReadAsync(first, read, first.Length - read, cancel);
                if (n == 0) return stream;
                read += n;
            }
            if (first[0] == 0x16 && first[1] == 0x03) // a TLS handshake record (no op code starts so)
            {
                var tls = new SslStream(new PrefixedStream(first, stream, stream));
                await tls.AuthenticateAsServerAsync(new SslServerAuthenticationOptions { ServerCertificate = certificate }, cancel);
                return await AcceptIfWebSocket(tls, files, certificate, cancel);
            }
            var buffered = new BufferedStream(stream);
            if (Encoding.ASCII.GetString(first) != "GET ") return new PrefixedStream(first, buffered, stream);

            var request = new StringBuilder("GET ");
            while (!request.ToString().EndsWith("\r\n\r\n"))
            {
                int b = buffered.ReadByte();
                if (b < 0) throw new IOException("the web socket handshake ended early");
                request.Append((char)b);
            }
            string key = null;
            foreach (var line in request.ToString().Split("\r\n"))
                if (line.StartsWith("Sec-WebSocket-Key:", StringComparison.OrdinalIgnoreCase)) key = line.Substring(18).Trim();
            if (key == null)
            {
                var body = files(Uri.UnescapeDataString(request.ToString().Split(' ')[1].TrimStart('/')));
                var head = Encoding.ASCII.GetBytes(body == null ? "HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\n\r\n"
                    : $"HTTP/1.1 200 OK\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n");
                await stream.WriteAsync(head, 0, head.Length, cancel);
                if (body != null) await stream.WriteAsync(body, 0, body.Length, cancel);
                return null;
            }
            var accept = Convert.ToBase64String(SHA1.HashData(Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
            var response = Encoding.ASCII.GetBytes($"HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: {accept}\r\n\r\n");
            await stream.WriteAsync(response, 0, response.Length, cancel);
            return new WebSocketStream(System.Net.WebSockets.WebSocket.CreateFromStream(new PrefixedStream(Array.Empty<byte>(), buffered, stream), true, null, TimeSpan.FromSeconds(30)));
        }

        public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancel)
        {
            while (pendingOffset >= pending.Length)
            {
                var message = new MemoryStream();
                var chunk = new byte[8192];
                WebSocketReceiveResult result;
                do
                {
                    result = await socket.ReceiveAsync(new ArraySegment<byte>(chunk), cancel);
                    if (result.MessageType == WebSocketMessageType.Close) return 0;
                    message.Write(chunk, 0, result.Count);
                } while (!result.EndOfMessage);
                pending = message.ToArray();
                pendingOffset = 0;
            }
            int toCopy = Math.Min(count, pending.Length - pendingOffset);
            Array.Copy(pending, pendingOffset, buffer, offset, toCopy);
            pendingOffset += toCopy;
            return toCopy;
        }

        public override Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancel) =>
            socket.SendAsync(new ArraySegment<byte>(buffer, offset, count), WebSocketMessageType.Binary, true, cancel);

        public override Task FlushAsync(CancellationToken cancel) => Task.CompletedTask;
        public override void Flush() { }
        public override int Read(byte[] buffer, int offset, int count) => ReadAsync(buffer, offset, count, CancellationToken.None).GetAwaiter().GetResult();
        public override void Write(byte[] buffer, int offset, int count) => WriteAsync(buffer, offset, count, CancellationToken.None).GetAwaiter().GetResult();
        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => true;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();

        /// <summary>Reads the bytes already read to tell the kind of connection, then the buffered reader; writes go straight to the connection (a
        /// buffered stream that has read ahead cannot be written to).</summary>
        private class PrefixedStream : Stream
        {
            private readonly byte[] prefix;
            private int prefixOffset;
            private readonly Stream inner;
            private readonly Stream writer;

            public PrefixedStream(byte[] prefix, Stream inner, Stream writer) { this.prefix = prefix; this.inner = inner; this.writer = writer; }

            public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancel)
            {
                if (prefixOffset >= prefix.Length) return await inner.ReadAsync(buffer, offset, count, cancel);
                int toCopy = Math.Min(count, prefix.Length - prefixOffset);
                Array.Copy(prefix, prefixOffset, buffer, offset, toCopy);
                prefixOffset += toCopy;
                return toCopy;
            }

            public override Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancel) => writer.WriteAsync(buffer, offset, count, cancel);
            public override Task FlushAsync(CancellationToken cancel) => writer.FlushAsync(cancel);
            public override void Flush() => writer.Flush();
            public override int Read(byte[] buffer, int offset, int count) => ReadAsync(buffer, offset, count, CancellationToken.None).GetAwaiter().GetResult();
            public override void Write(byte[] buffer, int offset, int count) => writer.Write(buffer, offset, count);
            public override bool CanRead => true;
            public override bool CanSeek => false;
            public override bool CanWrite => true;
            public override long Length => throw new NotSupportedException();
            public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
        }
    }
}
