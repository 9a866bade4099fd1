// Stand-in for Unity's UnityWebRequest (GET with a buffer download handler): sends off the frame thread, completes on the frame loop.
using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        readonly CancellationTokenSource cts = new CancellationTokenSource();
        public string url { get; set; }
        /// <summary>
        /// Every request starts with a download handler here, while a request made with Unity's
        /// constructor has none until one is set.
        /// </summary>
        public DownloadHandler downloadHandler { get; set; } = new DownloadHandler();
        public bool isDone { get; private set; }
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public bool isNetworkError => isDone && responseCode == 0 && error != null;
        public bool isHttpError => responseCode >= 400;

        public static UnityWebRequest Get(string uri) => new UnityWebRequest { url = uri };

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation { webRequest = this };
            Task.Run(async () =>
            {
                FetchResult r = null;
                string err = null;
                try { r = await WebFetch.Send(new HttpRequestMessage(HttpMethod.Get, url), null, WebFetch.DefaultConnectTimeout, cts.Token, null); }
                catch (Exception e) { err = e.Message; }
                EngineLoop.Post(() =>
                {
                    if (r != null)
                    {
                        responseCode = r.Status;
                        downloadHandler.data = r.Data;
                        if (r.Status >= 400) err = "HTTP/1.1 " + r.Status + " " + r.Reason;
                    }
                    error = err;
                    isDone = true;
                    op.Complete();
                });
            });
            return op;
        }

        public void Abort() => cts.Cancel();
        public void Dispose() => cts.Cancel();
    }

    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
        /// <summary>
        /// The text is always decoded as UTF-8 here, while Unity takes the charset from the
        /// response's Content-Type.
        /// </summary>
        public string text => data == null ? null : Encoding.UTF8.GetString(data);
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }
}
