// Shared sender behind the BestHTTP, UnityWebRequest and WWW stand-ins: HttpClient, local files, and the GUITAR_SERVER rewrite.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    internal sealed class FetchResult
    {
        public int Status;
        public string Reason;
        public byte[] Data;
    }

    internal static class WebFetch
    {
        public static readonly TimeSpan DefaultConnectTimeout = TimeSpan.FromSeconds(20);
        static readonly HttpRequestOptionsKey<TimeSpan> ConnectKey = new HttpRequestOptionsKey<TimeSpan>("ConnectTimeout");
        static readonly Dictionary<string, HttpClient> clients = new Dictionary<string, HttpClient>();

        // With GUITAR_SERVER=http://host:port every http(s) request goes there, keeping its path and query.
        public static Uri Route(Uri uri)
        {
            string server = Environment.GetEnvironmentVariable("GUITAR_SERVER");
            if (string.IsNullOrEmpty(server) || (uri.Scheme != "http" && uri.Scheme != "https")) return uri;
            var to = new Uri(server);
            return new UriBuilder(uri) { Scheme = to.Scheme, Host = to.Host, Port = to.Port }.Uri;
        }

        static HttpClient Client(Uri proxy)
        {
            lock (clients)
            {
                string key = proxy?.ToString() ?? "";
                if (!clients.TryGetValue(key, out HttpClient client))
                {
                    var handler = new SocketsHttpHandler { UseProxy = proxy != null, ConnectCallback = Connect };
                    if (proxy != null) handler.Proxy = new WebProxy(proxy);
                    clients[key] = client = new HttpClient(handler) { Timeout = Timeout.InfiniteTimeSpan };
                }
                return client;
            }
        }

        // Opens the TCP connection within the request's connect timeout (a TimeoutException marks a connect timeout).
        static async ValueTask<Stream> Connect(SocketsHttpConnectionContext ctx, CancellationToken ct)
        {
            if (!ctx.InitialRequestMessage.Options.TryGetValue(ConnectKey, out TimeSpan limit)) limit = DefaultConnectTimeout;
            var socket = new Socket(SocketType.Stream, ProtocolType.Tcp) { NoDelay = true };
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
            cts.CancelAfter(limit);
            try
            {
                await socket.ConnectAsync(ctx.DnsEndPoint, cts.Token);
                return new NetworkStream(socket, true);
            }
            catch (OperationCanceledException) when (!ct.IsCancellationRequested)
            {
                socket.Dispose();
                throw new TimeoutException("Connection to " + ctx.DnsEndPoint + " timed out");
            }
            catch
            {
                socket.Dispose();
                throw;
            }
        }

        // Sends the request (or reads a file:// URI) and reads the whole body; progress(bytesRead, length or -1) runs on the worker thread.
        public static async Task<FetchResult> Send(HttpRequestMessage msg, Uri proxy, TimeSpan connectTimeout, CancellationToken ct, Action<long, long> progress)
        {
            if (msg.RequestUri.IsFile)
                return new FetchResult { Status = 200, Reason = "OK", Data = await File.ReadAllBytesAsync(msg.RequestUri.LocalPath, ct) };
            msg.RequestUri = Route(msg.RequestUri);
            msg.Options.Set(ConnectKey, connectTimeout);
            using HttpResponseMessage resp = await Client(proxy).SendAsync(msg, HttpCompletionOption.ResponseHeadersRead, ct);
            long total = resp.Content.Headers.ContentLength ?? -1;
            using Stream body = await resp.Content.ReadAsStreamAsync(ct);
            var data = new MemoryStream();
            var buffer = new byte[65536];
            for (int n; (n = await body.ReadAsync(buffer, ct)) > 0;)
            {
                data.Write(buffer, 0, n);
                progress?.Invoke(data.Length, total);
            }
            return new FetchResult { Status = (int)resp.StatusCode, Reason = resp.ReasonPhrase, Data = data.ToArray() };
        }
    }
}
