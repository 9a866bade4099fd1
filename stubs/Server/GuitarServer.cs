// Stand-in for the app's server: an HTTP server on 127.0.0.1 answering from ServerData/ files, from the app's own saves and
// from its records (Accounts.cs, Shop.cs), keeping what it was told across its starts (State.cs).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Web;

// GET /a/b → data/a/b.json, with the fields that the app's own saves (Saves) or a test (Set) keep for that path in its "data";
// POST/PUT /a/b → the same after keeping the saved fields; a path with a handler (Handlers) answers from it, whatever the method;
// GET /files/... → the bytes of data/files/...; anything else → 404.
public partial class GuitarServer
{
    public class Request
    {
        public string Method { get; init; }
        public string Path { get; init; }
        public string Query { get; init; }
        public string Body { get; init; }
        public byte[] Data { get; init; }  // the body's bytes (an uploaded file)
        public string Uid { get; init; }   // the "uid" header: the user the app has logged in
        public override string ToString() => Method + " " + Path + (Query.Length > 0 ? "?" + Query : "");
    }

    public const int DefaultPort = 8525;

    static readonly JsonSerializerOptions Out = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    readonly HttpListener listener = new HttpListener();
    readonly string dataDir;
    readonly List<Request> requests = new List<Request>();
    // The app's own saves: the fields that a POST or PUT to the path sends are kept for the answers of the read path
    // ({id}: any one path part, the same in both). Never a purchase or activation state.
    static readonly (string post, string fields, string read)[] Saves =
    {
        ("v3/lessons/{id}", "event_data", "v3/lessons/{id}"), ("v3/materials/{id}", "offset_time", "v3/materials/{id}"),
        ("v3/push_control", "push_control", "v3/push_control"),
    };

    // Endpoints that answer from the request ({id}: any one path part): (server, the request, its fields (posted and the query's),
    // the data file's answer) → the answer (called with the server's lock held).
    static readonly Dictionary<string, Func<GuitarServer, Request, JsonObject, JsonNode, JsonNode>> Handlers = new Dictionary<string, Func<GuitarServer, Request, JsonObject, JsonNode, JsonNode>>
    {
        ["v3/exchange"] = (server, request, fields, refusal) => server.codes.TryGetValue(fields["code"]?.ToString() ?? "", out string title)
            ? JsonNode.Parse("{\"error\":0,\"message\":\"\",\"data\":{\"error_code\":0,\"message\":\"激活成功\",\"title\":" + JsonValue.Create(title).ToJsonString() + "}}")
            : refusal,
        // a played score's place among the other players' scores of that practice or song ("scores" of the data file)
        ["v3/students/play_score/{id}"] = (server, request, fields, doc) => Ranked(doc, fields, "ranking"),
        ["v2/score/playresult"] = (server, request, fields, doc) => Ranked(doc, fields, "totrank"),
        // a song's guide ("guides" of the data file by score id, else its error) with the student's bookmark; a bookmark click turns it over
        ["v3/score/guide"] = (server, request, fields, doc) => doc["guides"]?[fields["score_id"]?.ToString() ?? ""] is JsonObject guide
            ? new JsonObject { ["error"] = 0, ["message"] = "", ["data"] = server.Bookmarked(guide, fields) } : doc,
        ["v3/favor/click"] = (server, request, fields, doc) =>
        {
            if (!server.bookmarks.Remove(fields["score_id"]?.ToString() ?? "")) server.bookmarks.Add(fields["score_id"]?.ToString());
            doc["data"] = server.Bookmarked(new JsonObject(), fields);
            return doc;
        },
        ["v3/ucsms"] = (server, request, fields, sent) => server.SendCode(fields, sent, "SMS"),
        ["v3/ucsms_voice"] = (server, request, fields, sent) => server.SendCode(fields, sent, "voice call"),
        ["shop_login"] = (server, request, fields, refusal) => server.CodeLogin(fields, refusal),
        ["v1/login"] = (server, request, fields, refusal) => server.PasswordLogin(fields, refusal),
        ["v3/me"] = (server, request, fields, me) => server.Profile(request, me),
        ["v1/user/modify"] = (server, request, fields, done) => server.Modify(request, fields, done),
        ["v1/user/avatar"] = (server, request, fields, done) => server.Upload(request, done),
        ["shop/info"] = (server, request, fields, missing) => GoodsInfo(fields, missing),
        ["v3/check_valid"] = (server, request, fields, refusal) => CheckDiscount(fields, refusal),
        ["api/payment"] = (server, request, fields, refusal) => server.Charge(fields, refusal),
        // keys and tokens for uploading files to the cloud storage: as many as the request's count, each key new
        ["v3/uploads/token"] = (server, request, fields, doc) =>
        {
            var list = new JsonArray();
            for (int i = 0; i < (int.TryParse(fields["count"]?.ToString(), out int count) ? count : 1); i++)
            {
                string key = "videos/upload_" + ++server.uploadKeys + ".mp4";
                list.Add(new JsonObject { ["key"] = key, ["token"] = "token:" + Convert.ToBase64String(Encoding.UTF8.GetBytes(key)) });
            }
            doc["data"] = list;
            return doc;
        },
    };

    readonly Dictionary<string, JsonObject> kept = new Dictionary<string, JsonObject>(); // read path → fields
    readonly Dictionary<string, string> codes = new Dictionary<string, string>();        // activation code → the course it unlocks
    readonly HashSet<string> bookmarks = new HashSet<string>();                          // the scores that the student bookmarked
    int uploadKeys;                                                                      // upload keys handed out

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
        LoadState();
    }

    /// <summary>Starts from the data files again: forgets the requests, what it was told (also at its next start) and what tests set or registered.</summary>
    public void Reset()
    {
        lock (requests) requests.Clear();
        lock (kept) { kept.Clear(); codes.Clear(); bookmarks.Clear(); ResetRecords(); ForgetState(); }
    }

    /// <summary>A test's own setting: the answers of the path hold these fields (a JSON object) in their "data".</summary>
    public void Set(string path, string fields)
    {
        lock (kept) Keep(kept, path.Trim('/'), JsonNode.Parse(fields).AsObject());
    }

    /// <summary>A test's own activation code: the exchange accepts it for the course of that title.</summary>
    public void AcceptCode(string code, string title)
    {
        lock (kept) codes[code] = title;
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
            var data = new MemoryStream();
            req.InputStream.CopyTo(data);
            string path = req.Url.AbsolutePath;
            var request = new Request
            {
                Method = req.HttpMethod, Path = path, Query = req.Url.Query.TrimStart('?'), Data = data.ToArray(), Uid = req.Headers["uid"],
                Body = (req.ContentEncoding ?? Encoding.UTF8).GetString(data.ToArray()),
            };
            lock (requests) requests.Add(request);

            string key = Uri.UnescapeDataString(path).Trim('/');
            byte[] answer = Array.IndexOf(key.Split('/'), "..") >= 0 ? null : Answer(request, key, req.ContentType);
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

    byte[] Answer(Request request, string key, string contentType)
    {
        string method = request.Method;
        if (key.StartsWith("files/"))
        {
            string file = Path.Combine(dataDir, key);
            lock (kept) if (method == "GET" && uploads.TryGetValue(key, out byte[] uploaded)) return uploaded;
            return method == "GET" && File.Exists(file) ? File.ReadAllBytes(file) : null;
        }
        string jsonFile = Path.Combine(dataDir, key + ".json");
        if (key.Length == 0 || !File.Exists(jsonFile))
            return null;
        JsonNode doc = JsonNode.Parse(File.ReadAllText(jsonFile));
        JsonObject fields = Fields(request.Body, contentType);
        var form = HttpUtility.ParseQueryString(request.Query);
        foreach (string name in form.AllKeys)
            if (name != null) fields[name] = form[name];
        Select(doc as JsonObject, fields);
        lock (kept)
        {
            if (method == "POST" || method == "PUT" || method == "PATCH")
                foreach (var save in Saves)
                {
                    string read = ReadPath(save.post, save.read, key);
                    if (read == null || !fields.ContainsKey(save.fields)) continue;
                    var value = new JsonObject { [save.fields] = fields[save.fields]?.DeepClone() };
                    Keep(kept, read, value);
                    Keep(saved, read, value);
                }
            var handler = Handlers.FirstOrDefault(h => ReadPath(h.Key, h.Key, key) != null).Value;
            if (handler != null) doc = handler(this, request, fields, doc);
            ForInstrument((doc as JsonObject)?["data"] as JsonObject, fields);
            if (kept.TryGetValue(key, out var k))
                Merge(doc is JsonObject o && o["data"] is JsonObject d ? d : doc as JsonObject, k);
            if (handler != null || method != "GET") SaveState(); // only a handler or a save changes what the server was told
        }
        return Encoding.UTF8.GetBytes(doc.ToJsonString(Out));
    }

    // the read path of a save whose post path matches the key, or null
    static string ReadPath(string post, string read, string key)
    {
        string[] p = post.Split('/'), k = key.Split('/');
        if (p.Length != k.Length) return null;
        string id = null;
        for (int i = 0; i < p.Length; i++)
            if (p[i] == "{id}") id = k[i];
            else if (p[i] != k[i]) return null;
        return read.Replace("{id}", id);
    }

    static void Keep(Dictionary<string, JsonObject> into, string key, JsonObject fields)
    {
        if (!into.TryGetValue(key, out var to)) into[key] = to = new JsonObject();
        foreach (var f in fields)
            to[f.Key] = f.Value?.DeepClone();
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

    // A list answer ("data": [...]) keeps the items that match the request's parameters (query or posted fields) on the
    // fields that the items carry; an item's field that is a list matches any of its values.
    static void Select(JsonObject doc, JsonObject posted)
    {
        if (doc?["data"] is not JsonArray items) return;
        for (int i = items.Count - 1; i >= 0; i--)
            foreach (var p in posted)
            {
                JsonNode field = (items[i] as JsonObject)?[p.Key];
                string wanted = p.Value?.ToString();
                var values = field is JsonArray list ? list.Select(v => v?.ToString()) : new[] { field?.ToString() };
                if (field != null && !values.Contains(wanted)) { items.RemoveAt(i); break; }
            }
    }

    // An answer that differs by instrument holds in its data's "instruments" the fields of each instrument_type that the app
    // sends ("ukulele", "1") where they differ from its own (the guitar's).
    static void ForInstrument(JsonObject data, JsonObject fields)
    {
        if (data?["instruments"] is not JsonObject instruments) return;
        data.Remove("instruments");
        if (instruments[fields["instrument_type"]?.ToString() ?? ""] is JsonObject own)
            foreach (var f in own) data[f.Key] = f.Value?.DeepClone();
    }

    // the answer with its "data" field named place: 1 + the number of the data file's "scores" above the sent score
    static JsonNode Ranked(JsonNode doc, JsonObject fields, string place)
    {
        int score = int.TryParse(fields["score"]?.ToString(), out int s) ? s : 0;
        doc["data"][place] = 1 + (doc["scores"]?.AsArray().Count(other => other.GetValue<int>() > score) ?? 0);
        doc.AsObject().Remove("scores");
        return doc;
    }

    JsonObject Bookmarked(JsonObject data, JsonObject fields)
    {
        var answer = (JsonObject)data.DeepClone();
        answer["collection"] = bookmarks.Contains(fields["score_id"]?.ToString() ?? "") ? 1 : 0;
        return answer;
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
