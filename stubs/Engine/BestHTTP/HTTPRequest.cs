// Stand-in for BestHTTP's HTTPRequest: sends with HttpClient off the frame thread and calls back on the frame loop.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace BestHTTP
{
    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);
    public delegate void OnDownloadProgressDelegate(HTTPRequest originalRequest, long downloaded, long downloadLength);

    public enum HTTPMethods { Get, Head, Post, Put, Delete, Patch }

    public enum HTTPRequestStates { Initial, Queued, Processing, Finished, Error, Aborted, ConnectionTimedOut, TimedOut }

    public class HTTPRequest
    {
        readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        readonly Dictionary<string, List<string>> headers = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        CancellationTokenSource cts;
        volatile bool aborted;

        public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback) : this(uri, HTTPMethods.Get, callback) { }
        public HTTPRequest(Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback)
        {
            Uri = uri;
            MethodType = methodType;
            Callback = callback;
        }

        public Uri Uri { get; set; }
        public HTTPMethods MethodType { get; set; }
        public OnRequestFinishedDelegate Callback { get; set; }
        public OnDownloadProgressDelegate OnDownloadProgress;
        public HTTPRequestStates State { get; internal set; }
        public HTTPResponse Response { get; private set; }
        public Exception Exception { get; private set; }
        public object Tag { get; set; }
        public bool DisableCache { get; set; } // nothing is cached here
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(60);
        public TimeSpan ConnectTimeout { get; set; } = TimeSpan.FromSeconds(20);
        public byte[] RawData { get; set; }

        public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value));
        public void AddHeader(string name, string value)
        {
            if (!headers.TryGetValue(name, out List<string> values)) headers[name] = values = new List<string>();
            values.Add(value);
        }
        public void SetHeader(string name, string value) => headers[name] = new List<string> { value };

        public HTTPRequest Send()
        {
            State = HTTPRequestStates.Queued;
            cts = new CancellationTokenSource();
            Task.Run(Run);
            return this;
        }

        // The callback still comes, on the frame loop, with State Aborted and no response.
        public void Abort()
        {
            if (cts == null || State > HTTPRequestStates.Processing) return;
            aborted = true;
            cts.Cancel();
        }

        async Task Run()
        {
            State = HTTPRequestStates.Processing;
            HTTPResponse response = null;
            HTTPRequestStates state = HTTPRequestStates.Finished;
            Exception error = null;
            try
            {
                // Timeout starts before the connection here, so it covers connecting and the
                // transfer together; in BestHTTP it counts only after the connection is
                // established.
                cts.CancelAfter(Timeout);
                Action<long, long> progress = null;
                if (OnDownloadProgress != null)
                    progress = (got, total) => EngineLoop.Post(() => { if (State == HTTPRequestStates.Processing) OnDownloadProgress?.Invoke(this, got, total); });
                FetchResult r = await WebFetch.Send(BuildMessage(), HTTPManager.Proxy?.Address, ConnectTimeout, cts.Token, progress);
                response = new HTTPResponse(r.Status, r.Reason, r.Data);
            }
            catch (Exception e)
            {
                error = e;
                state = aborted ? HTTPRequestStates.Aborted
                    : e is OperationCanceledException ? HTTPRequestStates.TimedOut
                    : e.InnerException is TimeoutException ? HTTPRequestStates.ConnectionTimedOut
                    : HTTPRequestStates.Error;
            }
            EngineLoop.Post(() =>
            {
                State = state;
                Response = response;
                Exception = error;
                Callback?.Invoke(this, response);
            });
        }

        HttpRequestMessage BuildMessage()
        {
            var msg = new HttpRequestMessage(new HttpMethod(MethodType.ToString().ToUpperInvariant()), Uri);
            if (RawData != null) msg.Content = new ByteArrayContent(RawData);
            else if (fields.Count > 0) msg.Content = new FormUrlEncodedContent(fields);
            foreach (KeyValuePair<string, List<string>> h in headers)
            {
                if (msg.Headers.TryAddWithoutValidation(h.Key, h.Value) || msg.Content == null) continue;
                msg.Content.Headers.Remove(h.Key);
                msg.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
            }
            return msg;
        }
    }
}
