// What the server stand-in was told, kept across its starts as the real server keeps it: the accounts (with their nicknames and
// avatars), the app's own saves, the bookmarks and the uploaded files, in ServerState/state.json beside the server (its own
// folder, not the app's). Never a purchase or activation state, nor what a test set; Reset starts from the data files again.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

public partial class GuitarServer
{
    static readonly string StateFile = Path.Combine(Path.GetDirectoryName(typeof(GuitarServer).Assembly.Location), "ServerState", "state.json");

    readonly Dictionary<string, JsonObject> saved = new Dictionary<string, JsonObject>(); // read path → the fields that the app saved
    string written;                                                                       // the state as last written

    void LoadState()
    {
        ResetRecords();
        if (!File.Exists(StateFile)) return;
        written = File.ReadAllText(StateFile);
        JsonNode state = JsonNode.Parse(written);
        users = state["users"].DeepClone().AsArray();
        foreach (var s in state["saves"].AsObject())
        {
            saved[s.Key] = s.Value.DeepClone().AsObject();
            Keep(kept, s.Key, saved[s.Key]);
        }
        foreach (JsonNode b in state["bookmarks"].AsArray()) bookmarks.Add(b.ToString());
        foreach (var u in state["uploads"].AsObject()) uploads[u.Key] = Convert.FromBase64String(u.Value.ToString());
        uploadKeys = (int)state["uploadKeys"];
    }

    // written when it has changed (called with the server's lock held)
    void SaveState()
    {
        string state = new JsonObject
        {
            ["users"] = users.DeepClone(),
            ["saves"] = new JsonObject(saved.Select(s => KeyValuePair.Create(s.Key, s.Value.DeepClone()))),
            ["bookmarks"] = new JsonArray(bookmarks.Select(b => (JsonNode)b).ToArray()),
            ["uploads"] = new JsonObject(uploads.Select(u => KeyValuePair.Create(u.Key, (JsonNode)Convert.ToBase64String(u.Value)))),
            ["uploadKeys"] = uploadKeys,
        }.ToJsonString();
        if (state == written) return;
        Directory.CreateDirectory(Path.GetDirectoryName(StateFile));
        File.WriteAllText(StateFile + ".tmp", state);
        File.Move(StateFile + ".tmp", StateFile, true);
        written = state;
    }

    void ForgetState()
    {
        saved.Clear();
        uploadKeys = 0;
        written = null;
        if (File.Exists(StateFile)) File.Delete(StateFile);
    }
}
