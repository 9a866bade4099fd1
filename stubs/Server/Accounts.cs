// The server stand-in's accounts: the users of records/users.json, the SMS and voice codes that it sends and then checks,
// the password check, and the profile edits and avatar uploads that it keeps (across its starts: State.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

public partial class GuitarServer
{
    const string DefaultAvatar = "http://img.musicapp.example/files/images/avatar.png";

    JsonArray users;                                                                  // uid, phone, password, nickname, avatar
    readonly Dictionary<string, string> sentCodes = new Dictionary<string, string>(); // phone → the code it was sent
    readonly Dictionary<string, byte[]> uploads = new Dictionary<string, byte[]>();   // files/... → an uploaded file
    readonly Random random = new Random();

    static JsonNode Record(string name)
    {
        return JsonNode.Parse(File.ReadAllText(Path.Combine(Path.GetDirectoryName(typeof(GuitarServer).Assembly.Location), "ServerRecords", name)));
    }

    void ResetRecords()
    {
        users = Record("users.json").AsArray();
        sentCodes.Clear();
        uploads.Clear();
    }

    /// <summary>A test's own look at the phone: the code that the server last sent to it (by SMS or voice call), or null.</summary>
    public string SentCode(string phone)
    {
        lock (kept) return sentCodes.TryGetValue(phone, out string code) ? code : null;
    }

    JsonObject User(Func<JsonNode, bool> match)
    {
        return users.FirstOrDefault(u => match(u)) as JsonObject;
    }

    JsonObject UserOf(Request request) { return User(u => u["uid"].ToString() == request.Uid); }

    static JsonNode Error(string field, object value, string messageField, string message)
    {
        return new JsonObject { [field] = JsonValue.Create(value), [messageField] = message, ["data"] = new JsonObject() };
    }

    // ucsms / ucsms_voice: a code of six digits for a phone number; the phone's owner reads it on the server's console
    JsonNode SendCode(JsonObject fields, JsonNode sent, string how)
    {
        string phone = fields["phone"]?.ToString() ?? "";
        if (!Regex.IsMatch(phone, @"^1\d{10}$")) return Error("error", 1, "msg", "手机号码格式不正确");
        string code = random.Next(0, 1000000).ToString("D6");
        sentCodes[phone] = code;
        Console.WriteLine("GuitarServer: " + how + " to " + phone + ": your code is " + code);
        return sent;
    }

    // the login answer: the user's profile and a new session token
    static JsonObject Session(JsonObject user)
    {
        return new JsonObject
        {
            ["uid"] = user["uid"].DeepClone(), ["token"] = Guid.NewGuid().ToString("N"),
            ["nickname"] = user["nickname"].DeepClone(), ["avatar"] = user["avatar"].DeepClone(),
        };
    }

    // shop_login: the code sent to the phone logs its user in (once); a phone without an account gets a new one
    JsonNode CodeLogin(JsonObject fields, JsonNode refusal)
    {
        string phone = fields["phone"]?.ToString() ?? "";
        if (!sentCodes.TryGetValue(phone, out string code) || code != fields["verify"]?.ToString()) return refusal;
        sentCodes.Remove(phone);
        JsonObject user = User(u => u["phone"].ToString() == phone);
        if (user == null)
        {
            user = new JsonObject
            {
                ["uid"] = users.Max(u => (int)u["uid"]) + 1, ["phone"] = phone, ["password"] = "",
                ["nickname"] = "用户" + phone.Substring(phone.Length - 4), ["avatar"] = DefaultAvatar,
            };
            users.Add(user);
        }
        return new JsonObject { ["error"] = 0, ["msg"] = "", ["data"] = Session(user) };
    }

    // v1/login: the phone's account and its password (sent in base64)
    JsonNode PasswordLogin(JsonObject fields, JsonNode refusal)
    {
        string password;
        try { password = Encoding.UTF8.GetString(Convert.FromBase64String(fields["password"]?.ToString() ?? "")); }
        catch (FormatException) { return refusal; }
        JsonObject user = User(u => u["phone"].ToString() == fields["tel"]?.ToString());
        if (user == null || password.Length == 0 || user["password"].ToString() != password) return refusal;
        return new JsonObject { ["result"] = 1, ["desc"] = "", ["data"] = Session(user) };
    }

    // v3/me: the profile of the user that asks (the data file's for a user without an account)
    JsonNode Profile(Request request, JsonNode me)
    {
        JsonObject user = UserOf(request);
        if (user != null && me["data"] is JsonObject data)
            foreach (string f in new[] { "uid", "nickname", "avatar" })
                data[f] = user[f].DeepClone();
        return me;
    }

    static readonly JsonNode NotLoggedIn = Error("result", 0, "desc", "请先登录");

    // v1/user/modify: the user's new nickname
    JsonNode Modify(Request request, JsonObject fields, JsonNode done)
    {
        JsonObject user = UserOf(request);
        if (user == null) return NotLoggedIn.DeepClone();
        if (fields["nickname"] != null) user["nickname"] = fields["nickname"].ToString();
        return done;
    }

    // v1/user/avatar: the uploaded picture, served from then on as the user's avatar
    JsonNode Upload(Request request, JsonNode done)
    {
        JsonObject user = UserOf(request);
        if (user == null) return NotLoggedIn.DeepClone();
        if (request.Data.Length == 0) return Error("result", 0, "desc", "没有收到图片");
        string file = "files/avatars/" + user["uid"] + "-" + (uploads.Count + 1) + ".png";
        uploads[file] = request.Data;
        user["avatar"] = "http://img.musicapp.example/" + file;
        done["data"]["header"] = user["avatar"].DeepClone();
        return done;
    }
}
