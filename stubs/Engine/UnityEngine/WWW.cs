// Stand-in for Unity's WWW: fetches an http(s) URL with HttpClient or reads a local file (file:// or a path) on the next frame; yields until done.
// Its audio clip holds the samples of a downloaded WAV.
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly string url;
        readonly CancellationTokenSource cts = new CancellationTokenSource();
        volatile float downloaded;

        public WWW(string url)
        {
            this.url = url;
            if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                Task.Run(Fetch);
            else
                EngineLoop.Post(ReadFile);
        }

        public bool isDone { get; private set; }
        public string error { get; private set; }
        public byte[] bytes { get; private set; } = Array.Empty<byte>();
        public float progress => isDone ? 1f : downloaded;
        public override bool keepWaiting => !isDone;

        async Task Fetch()
        {
            byte[] data = Array.Empty<byte>();
            string err = null;
            try
            {
                FetchResult r = await WebFetch.Send(new HttpRequestMessage(HttpMethod.Get, url), null, WebFetch.DefaultConnectTimeout, cts.Token,
                    (got, total) => { if (total > 0) downloaded = (float)got / total; });
                data = r.Data;
                if (r.Status < 200 || r.Status > 299) err = r.Status + " " + r.Reason;
            }
            catch (Exception e) { err = e.Message; }
            EngineLoop.Post(() => Finish(data, err));
        }

        void ReadFile()
        {
            // "file:///" + an absolute path (four slashes) names that path, as Unity reads it
            try { Finish(File.ReadAllBytes(url.StartsWith("file:", StringComparison.OrdinalIgnoreCase) ? new Uri("file:///" + url.Substring(5).TrimStart('/')).LocalPath : url), null); }
            catch (Exception e) { Finish(Array.Empty<byte>(), e.Message); }
        }

        void Finish(byte[] data, string err)
        {
            bytes = data;
            error = err;
            isDone = true;
        }

        public AudioClip GetAudioClip() => Clip();
        public AudioClip GetAudioClip(bool threeD, bool stream) => Clip();
        /// <summary>
        /// The threeD, stream and audioType arguments are ignored in this stub, and the bytes are
        /// always read as a WAV, unlike Unity, which decodes the clip by its audio type.
        /// </summary>
        public AudioClip GetAudioClip(bool threeD, bool stream, AudioType audioType) => Clip();
        AudioClip Clip() => AudioClip.FromWav(Path.GetFileNameWithoutExtension(url.Split('?')[0]), bytes);

        public void Dispose() => cts.Cancel();
    }
}
