// Stand-in for Unity's WWW: the download runs on a worker (HTTP(S) with HttpClient, file:// from disk) and the
// object reports its progress and result, as Unity's does, to code that polls it or yields it in a coroutine.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private static readonly HttpClient client = new HttpClient();
        private readonly Task<byte[]> download;

        public WWW(string url)
        {
            this.url = url;
            download = Task.Run(() => Fetch(url));
        }

        public string url { get; }
        public bool isDone => download.IsCompleted;
        public float progress => isDone ? 1f : 0f;
        public override bool keepWaiting => !isDone;

        /// <summary>Null while running or when it succeeded; the failure's message when it failed.</summary>
        public string error => download.IsFaulted ? download.Exception.GetBaseException().Message : null;

        public byte[] bytes => download.IsCompletedSuccessfully ? download.Result : new byte[0];

        private static async Task<byte[]> Fetch(string url)
        {
            var uri = new Uri(url);
            if (uri.IsFile) return await File.ReadAllBytesAsync(uri.LocalPath);
            using (var response = await client.GetAsync(uri))
            {
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsByteArrayAsync();
            }
        }

        public void Dispose() { }
    }
}
