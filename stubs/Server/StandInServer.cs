// The stand-in server: accepts connections on 127.0.0.1 (plain TCP, or a web socket on the same port),
// reads the program's frames ([u16 op code][u32 length][content]) and answers each one, in order, with the
// same op code and a ServerError byte first. A plain HTTP GET on the port gets one of its files (the products
// bank's bundles host); "{port}" in a shared setting's value stands for the port it listens on. A connection that
// opens with TLS is served the same way over HTTPS, with a self-signed certificate for 127.0.0.1 made at the start
// and written as PEM to CertificatePath (a client trusts it as a CA, e.g. SSL_CERT_FILE on Linux).
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using IxvoNo.API;
using IxvoNo.API.Enums;

namespace IxvoNo.Server
{
    public class StandInServer : IDisposable
    {
        public readonly ServerState State;
        private readonly Handlers handlers;
        private TcpListener listener;
        private X509Certificate2 certificate;
        private readonly CancellationTokenSource stopping = new CancellationTokenSource();

        public StandInServer(ServerState state)
        {
            State = state;
            handlers = new Handlers(state);
        }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        /// <summary>The PEM file of the certificate the server's HTTPS answers with.</summary>
        public string CertificatePath { get; private set; }

        /// <summary>Starts listening on 127.0.0.1; port 0 takes a free one.</summary>
        public void Start(int port)
        {
            lock (State)
                foreach (var setting in new System.Collections.Generic.List<string>(State.sharedSettings.Keys))
                    State.sharedSettings[setting] = State.sharedSettings[setting].Replace("{port}", port.ToString());
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            using (var key = ECDsa.Create(ECCurve.NamedCurves.nistP256))
            {
                var request = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256);
                var names = new SubjectAlternativeNameBuilder();
                names.AddIpAddress(IPAddress.Loopback);
                request.CertificateExtensions.Add(names.Build());
                using (var made = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddMinutes(-5), DateTimeOffset.UtcNow.AddYears(1)))
                    certificate = X509CertificateLoader.LoadPkcs12(made.Export(X509ContentType.Pkcs12), null);
            }
            CertificatePath = Path.Combine(Path.GetTempPath(), "IxvoNo", "StandInServer", Port + ".pem");
            Directory.CreateDirectory(Path.GetDirectoryName(CertificatePath));
            System.IO.File.WriteAllText(CertificatePath, certificate.ExportCertificatePem());
            Task.Run(AcceptLoop);
        }

        public void Dispose()
        {
            stopping.Cancel();
            listener?.Stop();
            if (CertificatePath != null) System.IO.File.Delete(CertificatePath);
        }

        private async Task AcceptLoop()
        {
            while (!stopping.IsCancellationRequested)
            {
                TcpClient client;
                try { client = await listener.AcceptTcpClientAsync(stopping.Token); }
                catch (Exception) { return; }
                _ = Task.Run(() => Serve(client));
            }
        }

        private async Task Serve(TcpClient client)
        {
            using (client)
            using (stopping.Token.Register(client.Close))
            {
                var session = new Session();
                try
                {
                    var stream = await WebSocketStream.AcceptIfWebSocket(client.GetStream(), File, certificate, stopping.Token);
                    if (stream == null) return;
                    while (!stopping.IsCancellationRequested)
                    {
                        var header = new byte[Packet.PacketHeaderSize];
                        if (!await ReadExactly(stream, header)) return;
                        var frame = new byte[Packet.PacketHeaderSize + Packet.GetContentLengthFromPacketHeader(header)];
                        Array.Copy(header, frame, header.Length);
                        if (!await ReadExactly(stream, frame, header.Length)) return;

                        byte[] reply;
                        lock (State) reply = handlers.Answer(session, new Packet(frame));
                        await stream.WriteAsync(reply, 0, reply.Length, stopping.Token);
                        await stream.FlushAsync(stopping.Token);
                    }
                }
                catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException || ex is OperationCanceledException || ex is SocketException || ex is System.Security.Authentication.AuthenticationException)
                {
                }
                finally
                {
                    lock (State) if (session.rendererId != null) State.renderersOnline.Remove(session.rendererId);
                }
            }
        }

        private byte[] File(string path)
        {
            lock (State) return State.files.TryGetValue(path, out var body) ? body : null;
        }

        private async Task<bool> ReadExactly(Stream stream, byte[] buffer, int offset = 0)
        {
            while (offset < buffer.Length)
            {
                int read = await stream.ReadAsync(buffer, offset, buffer.Length - offset, stopping.Token);
                if (read == 0) return false;
                offset += read;
            }
            return true;
        }
    }

    public class Session
    {
        public bool initialized;
        public Guid? userId;
        public string rendererId;
    }

    public class ServerErrorException : Exception
    {
        public readonly ServerError error;
        public readonly Action<Packet> writeAfterError;

        public ServerErrorException(ServerError error, Action<Packet> writeAfterError = null) : base(error.ToString())
        {
            this.error = error;
            this.writeAfterError = writeAfterError;
        }
    }
}
