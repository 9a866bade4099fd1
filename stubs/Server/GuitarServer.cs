// Stand-in for the app's server: an HTTP server on 127.0.0.1 answering from ServerData/ files and from what was posted.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Web;

// GET /a/b → data/a/b.json; PUT/POST /a/b keeps the fields (form or JSON) and answers data/a/b.json merged with them;
// GET /files/... → the bytes of data/files/...; anything else → 404.
public class GuitarServer
{
    public class Request
    {
        public string Method { get; init; }
        public string Path { get; init; }
        public string Query { get; init; }
        public string Body { get; init; }
        public override string ToString() => Method + " " + Path + (Query.Length > 0 ? "?" + Query : "");
    }

    public const int DefaultPort = 8525;

    static readonly JsonSerializerOptions Out = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    readonly HttpListener listener = new HttpListener();
    readonly string dataDir;
    readonly List<Request> requests = new List<Request>();
    readonly Dictionary<string, JsonObject> posted = new Dictionary<string, JsonObject>();
    readonly Dictionary<string, List<string>> links = new Dictionary<string, List<string>>();

    public string Url { get; }

    public IReadOnlyList<Request> Requests
    {
        get { lock (requests) return requests.ToArray(); }
    }

    GuitarServer(int port, string dataDir)
    {
        this.dataDir = dataDir;
        Url = "http://127.0.0.1:" + port;
        listener.Prefixes.Add(Url + "/");
        string linkFile = Path.Combine(dataDir, "links.txt");
        if (File.Exists(linkFile))
            foreach (string line in File.ReadAllLines(linkFile))
            {
                string[] p = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (p.Length < 2 || p[0].StartsWith("#")) continue;
                if (!links.TryGetValue(p[0], out var to)) links[p[0]] = to = new List<string>();
                to.Add(p[1]);
            }
    }

    /// <summary>Starts on the port of the setting GUITAR_SERVER_PORT (default 8525; 0 = a free port).</summary>
    public static GuitarServer Start()
    {
        string s = Environment.GetEnvironmentVariable("GUITAR_SERVER_PORT");
        return Start(string.IsNullOrEmpty(s) ? DefaultPort : int.Parse(s, CultureInfo.InvariantCulture));
    }

    public static GuitarServer Start(int port)
    {
        string dir = Path.Combine(Path.GetDirectoryName(typeof(GuitarServer).Assembly.Location), "ServerData");
        for (int attempt = 0; ; attempt++)
        {
            var server = new GuitarServer(port != 0 ? port : FreePort(), dir);
            try
            {
                server.listener.Start();
            }
            catch (HttpListenerException) when (port == 0 && attempt < 5)
            {
                continue;
            }
            Task.Run(server.Loop);
            return server;
        }
    }

    public void Stop()
    {
        if (listener.IsListening) listener.Stop();
        listener.Close();
    }

    static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    async Task Loop()
    {
        while (listener.IsListening)
        {
            HttpListenerContext ctx;
            try { ctx = await listener.GetContextAsync(); }
            catch (Exception) { return; }
            _ = Task.Run(() => Handle(ctx));
        }
    }

    void Handle(HttpListenerContext ctx)
    {
        try
        {
            var req = ctx.Request;
            string body;
            using (var reader = new StreamReader(req.InputStream, req.ContentEncoding ?? Encoding.UTF8))
                body = reader.ReadToEnd();
            string path = req.Url.AbsolutePath;
            string query = req.Url.Query.TrimStart('?');
            lock (requests) requests.Add(new Request { Method = req.HttpMethod, Path = path, Query = query, Body = body });

            string key = Uri.UnescapeDataString(path).Trim('/');
            byte[] answer = Array.IndexOf(key.Split('/'), "..") >= 0 ? null : Answer(req.HttpMethod, key, body, req.ContentType);
            ctx.Response.StatusCode = answer != null ? 200 : 404;
            ctx.Response.ContentType = ContentType(answer != null ? key : "");
            answer ??= Encoding.UTF8.GetBytes("{\"error\":404,\"message\":\"not found: " + path + "\"}");
            ctx.Response.ContentLength64 = answer.Length;
            ctx.Response.OutputStream.Write(answer, 0, answer.Length);
        }
        catch (Exception e)
        {
            Console.Error.WriteLine("GuitarServer: " + e.Message);
            try { ctx.Response.StatusCode = 500; } catch (Exception) { }
        }
        finally
        {
            try { ctx.Response.Close(); } catch (Exception) { }
        }
    }

    byte[] Answer(string method, string key, string body, string contentType)
    {
        if (key.StartsWith("files/"))
        {
            string file = Path.Combine(dataDir, key);
            return method == "GET" && File.Exists(file) ? File.ReadAllBytes(file) : null;
        }
        string jsonFile = Path.Combine(dataDir, key + ".json");
        if (key.Length == 0 || !File.Exists(jsonFile))
            return null;
        JsonNode doc = JsonNode.Parse(File.ReadAllText(jsonFile));
        lock (posted)
        {
            if (method == "POST" || method == "PUT" || method == "PATCH")
            {
                JsonObject fields = Fields(body, contentType);
                Keep(key, fields);
                if (links.TryGetValue(key, out var targets))
                    foreach (string target in targets)
                        Keep(target, fields);
            }
            if (posted.TryGetValue(key, out var kept))
                Merge(doc is JsonObject o && o["data"] is JsonObject d ? d : doc as JsonObject, kept);
        }
        return Encoding.UTF8.GetBytes(doc.ToJsonString(Out));
    }

    void Keep(string key, JsonObject fields)
    {
        if (!posted.TryGetValue(key, out var kept)) posted[key] = kept = new JsonObject();
        foreach (var f in fields)
            kept[f.Key] = f.Value?.DeepClone();
    }

    // Form fields or a JSON object body.
    static JsonObject Fields(string body, string contentType)
    {
        var fields = new JsonObject();
        string t = body.TrimStart();
        if ((contentType ?? "").Contains("json") || t.StartsWith("{"))
        {
            try { return JsonNode.Parse(body) as JsonObject ?? fields; }
            catch (JsonException) { return fields; }
        }
        var form = HttpUtility.ParseQueryString(body);
        foreach (string name in form.AllKeys)
            if (name != null) fields[name] = form[name];
        return fields;
    }

    // A posted text takes the type of the value it replaces: "0"/"1"/"true"/"false" for a bool, digits for a number.
    static void Merge(JsonObject target, JsonObject kept)
    {
        if (target == null) return;
        foreach (var f in kept)
        {
            JsonNode value = f.Value?.DeepClone();
            if (value is JsonValue v && v.TryGetValue(out string text) && target[f.Key] is JsonValue old)
            {
                if (old.GetValueKind() is JsonValueKind.True or JsonValueKind.False)
                    value = text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase);
                else if (old.GetValueKind() == JsonValueKind.Number && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double n))
                    value = JsonNode.Parse(n.ToString("R", CultureInfo.InvariantCulture));
            }
            target[f.Key] = value;
        }
    }

    static string ContentType(string key)
    {
        if (!key.StartsWith("files/")) return "application/json; charset=utf-8";
        switch (Path.GetExtension(key).ToLowerInvariant())
        {
            case ".png": return "image/png";
            case ".jpg": case ".jpeg": return "image/jpeg";
            case ".wav": return "audio/wav";
            case ".mp3": return "audio/mpeg";
            case ".mp4": return "video/mp4";
            case ".html": return "text/html; charset=utf-8";
            case ".json": return "application/json; charset=utf-8";
            default: return "application/octet-stream";
        }
    }
}
