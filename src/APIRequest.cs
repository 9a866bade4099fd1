/*
 * Wraps BestHTTP requests against a base address. A caller gets an instance from Create, may set a
 * timeout, and then calls a send or download method. Each of these builds the request, has Prepare
 * add the shared headers and the timeout, and sends it. The shared headers live in one static
 * dictionary, which is built on the first request and rebuilt by resetNativeHeaders. When
 * bUseHttpDNS is on, NewRequest points the request at a looked-up IP. Finished handlers are
 * adapted to the caller's delegates, and ResponseText supplies the text when no response came
 * back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using BestHTTP;
using UnityEngine;

/// <summary>
/// 接口请求：基础地址 + 接口路径，带公共请求头，回调在主线程
/// </summary>
public class APIRequest
{
    public delegate void APIResponseCallback(APIRequest apiRequest, bool isSuccess, string responseText);
    public delegate void APIResponseCodeCallback(APIRequest apiRequest, long responseCode, string responseText);
    public delegate void DownloadProgressCallback(APIRequest apiRequest, float progress);
    public delegate void DownloadCompleteCallback(APIRequest apiRequest, bool isSuccess, int code, string savePath);

    // Create(string.Empty) 用的默认接口地址
    public const string DefaultBaseUrl = "https://api.lessons.example:2525/v3/";

    // 重试时切换：用 HttpDNS 查到的 IP 直连
    public static bool bUseHttpDNS { get; set; }

    /// <summary>
    /// Static, so every instance sends the same headers; it stays null until resetNativeHeaders
    /// runs, either directly or from the first Prepare.
    /// </summary>
    static Dictionary<string, string> nativeHeaders;

    string baseUrl;
    int timeOut;
    HTTPRequest request;

    public string url { get; private set; }

    public static APIRequest Create(string baseUrl = null)
    {
        // The base is joined to the path with no separator added, so with the default base the
        // path "me" becomes ".../v3/me".
        return new APIRequest { baseUrl = string.IsNullOrEmpty(baseUrl) ? DefaultBaseUrl : baseUrl };
    }

    /// <summary>
    /// 重新生成公共请求头（登录、退出后调用）
    /// </summary>
    public static void resetNativeHeaders()
    {
        // The four keys are written into the dictionary the bridge returns, replacing any entries
        // it already has with those names.
        var headers = NativeBridgeHelper.getRequestHeaderDict();
        UserHelper user = Singleton<UserHelper>.Instance;
        headers["uid"] = user.UID;
        headers["token"] = user.TOKEN;
        headers["version"] = AppCfg.AppVersion;
        headers["platform"] = Application.platform.ToString();
        nativeHeaders = headers;
    }

    /// <summary>
    /// Prepare reads this when a request is sent, so it must be set first; zero or a negative value
    /// keeps the library's own timeout.
    /// </summary>
    public APIRequest SetTimeOut(int seconds)
    {
        timeOut = seconds;
        return this;
    }

    // uploadFilePath：要上传的文件，内容作为正文
    public APIRequest Send(HTTPMethods method, string path, Dictionary<string, string> parameters, APIResponseCallback callback = null, string uploadFilePath = null)
    {
        // A null or missing file sends no body rather than failing; an existing file is read whole
        // into memory and, through Start, is labelled as JSON.
        byte[] body = uploadFilePath != null && File.Exists(uploadFilePath) ? File.ReadAllBytes(uploadFilePath) : null;
        Start(method, path, parameters, body, (req, resp) =>
        {
            // A response that arrives with a failing status also counts as false; an abort or
            // timeout gives false with the text from ResponseText.
            if (callback != null)
                callback(this, resp != null && resp.IsSuccess, ResponseText(req, resp));
        });
        return this;
    }

    public APIRequest Send(string method, string path, Dictionary<string, string> parameters, MonoBehaviour owner, APIResponseCodeCallback callback)
    {
        // The name is matched without regard to case, so "post" becomes HTTPMethods.Post; an
        // unknown name throws before any request is built.
        var m = (HTTPMethods)Enum.Parse(typeof(HTTPMethods), method, true);
        Start(m, path, parameters, null, (req, resp) =>
        {
            // A destroyed owner silences the callback, but a null owner does not; with no response
            // the code passed is 0.
            if (callback != null && !Gone(owner))
                callback(this, resp != null ? resp.StatusCode : 0, ResponseText(req, resp));
        });
        return this;
    }

    // POST 一段 JSON 正文
    public void SendRawData(string path, string data, APIResponseCallback callback = null)
    {
        // A null string is sent as an empty body.
        Start(HTTPMethods.Post, path, null, Encoding.UTF8.GetBytes(data ?? string.Empty), (req, resp) =>
        {
            if (callback != null)
                callback(this, resp != null && resp.IsSuccess, ResponseText(req, resp));
        });
    }

    /// <summary>
    /// 下载文件到 savePath，进度 0-1
    /// </summary>
    public void DownloadFile(string fileUrl, string savePath, DownloadProgressCallback onProgress, DownloadCompleteCallback onComplete, bool createDirectory = false)
    {
        // The file address is used as given and is not joined to baseUrl.
        url = fileUrl;
        request = NewRequest(fileUrl, HTTPMethods.Get, (req, resp) =>
        {
            // If the file cannot be written, the error is logged and ok becomes false, but the
            // real status code (for example 200) is still passed to onComplete.
            bool ok = resp != null && resp.IsSuccess;
            if (ok)
            {
                try
                {
                    // Only the parent folder of savePath is created, and only when asked;
                    // otherwise a missing folder makes the write fail.
                    if (createDirectory)
                        Directory.CreateDirectory(Path.GetDirectoryName(savePath));
                    File.WriteAllBytes(savePath, resp.Data);
                }
                catch (Exception e)
                {
                    Debug.LogError("DownloadFile write failed: " + savePath + " " + e.Message);
                    ok = false;
                }
            }
            if (onComplete != null)
                onComplete(this, ok, resp != null ? resp.StatusCode : 0, savePath);
        });
        // With an unknown length of 0 the progress stays 0; for example, 512 of 2048 bytes gives
        // 0.25.
        if (onProgress != null)
            request.OnDownloadProgress = (req, downloaded, length) => onProgress(this, length > 0 ? (float)downloaded / length : 0f);
        Prepare(request);
        request.Send();
    }

    public void Cancel()
    {
        if (request != null)
            request.Abort();
    }

    void Start(HTTPMethods method, string path, Dictionary<string, string> parameters, byte[] rawData, OnRequestFinishedDelegate finished)
    {
        // Any path starting with "http", https included, is used as a full address and baseUrl is
        // ignored.
        string full = path != null && path.StartsWith("http") ? path : baseUrl + path;
        // For GET and DELETE the parameters go into the query string, for example {a:"1", b:"x y"}
        // gives "?a=1&b=x%20y", or "&a=1..." if the path already has "?". Setting parameters to
        // null keeps them from also being sent as form fields.
        if (parameters != null && parameters.Count > 0 && (method == HTTPMethods.Get || method == HTTPMethods.Delete))
        {
            var query = new StringBuilder();
            foreach (var p in parameters)
                query.Append(query.Length == 0 ? "" : "&").Append(Uri.EscapeDataString(p.Key)).Append('=').Append(Uri.EscapeDataString(p.Value ?? ""));
            full += (full.Contains("?") ? "&" : "?") + query;
            parameters = null;
        }
        // This records the address before any HttpDNS change.
        url = full;
        request = NewRequest(full, method, finished);
        if (parameters != null)
            foreach (var p in parameters)
                request.AddField(p.Key, p.Value ?? "");
        if (rawData != null)
        {
            request.RawData = rawData;
            // Every raw body is labelled JSON, uploaded files included.
            request.SetHeader("Content-Type", "application/json");
        }
        Prepare(request);
        request.Send();
    }

    void Prepare(HTTPRequest req)
    {
        // The headers are built on the first request, so every request reads the login data as it
        // is at that moment.
        if (nativeHeaders == null)
            resetNativeHeaders();
        // A null header value is sent as an empty string.
        foreach (var h in nativeHeaders)
            req.SetHeader(h.Key, h.Value ?? "");
        if (timeOut > 0)
            req.Timeout = TimeSpan.FromSeconds(timeOut);
    }

    // HttpDNS 打开且查到 IP 时直连 IP，原域名放进 Host 头
    static HTTPRequest NewRequest(string address, HTTPMethods method, OnRequestFinishedDelegate finished)
    {
        var uri = new Uri(address);
        // File URIs skip the lookup; an empty or null IP falls back to the address as given.
        string ip = bUseHttpDNS && !uri.IsFile ? Singleton<HttpDNSTool>.Instance.getIp(uri.Host) : null;
        if (string.IsNullOrEmpty(ip))
            return new HTTPRequest(uri, method, finished);
        // Only the host is replaced; scheme, port, path and query stay the same, and the Host
        // header keeps the original authority, for example "api.lessons.example:2525".
        var req = new HTTPRequest(new UriBuilder(uri) { Host = ip }.Uri, method, finished);
        req.SetHeader("Host", uri.Authority);
        return req;
    }

    // 失败时的文字：有响应用正文；取消为 "Aborted"，超时为 "TimedOut"；否则是网络错误信息
    static string ResponseText(HTTPRequest req, HTTPResponse resp)
    {
        // Any response returns its body, even one with a failing status.
        if (resp != null)
            return resp.DataAsText;
        // Non-error states such as Aborted or TimedOut are returned by name.
        if (req.State != HTTPRequestStates.Error)
            return req.State.ToString();
        Exception e = req.Exception;
        // This walks down the inner exceptions and stops at the first SocketException or at the
        // innermost one, so the message is the closest to the network.
        while (e != null && e.InnerException != null && !(e is SocketException))
            e = e.InnerException;
        return e != null ? e.Message : req.State.ToString();
    }

    static bool Gone(MonoBehaviour owner)
    {
        // Unity's == reports a destroyed object as null, while ReferenceEquals sees the live C#
        // reference, so only a destroyed owner counts as gone and a null owner does not.
        return !ReferenceEquals(owner, null) && owner == null;
    }
}
