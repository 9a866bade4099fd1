// Stand-in for the SimpleJSON plug-in: a JSON tree (JSONNode and its kinds) read with System.Text.Json.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string text) => JSONNode.Parse(text);
    }

    // A missing key or index reads as a JSONLazy: it equals null, IsNull is true, Value "", AsInt 0, AsBool false.
    public abstract class JSONNode
    {
        static readonly JsonSerializerOptions Esc = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        internal static string Quote(string s) => JsonSerializer.Serialize(s, Esc);

        /// <summary>
        /// Both indexers are read-only in this stub, so a tree parsed here cannot be changed;
        /// SimpleJSON's indexers also have setters that add or replace entries.
        /// </summary>
        public virtual JSONNode this[string key] => new JSONLazy();
        public virtual JSONNode this[int index] => new JSONLazy();
        public virtual int Count => 0;
        /// <summary>
        /// Value is read-only here, while SimpleJSON lets a node's Value be set.
        /// </summary>
        public virtual string Value => "";
        public virtual bool IsNull => false;
        public bool IsArray => this is JSONArray;
        public virtual JSONArray AsArray => this as JSONArray;
        public virtual JSONObject AsObject => this as JSONObject;
        public virtual double AsDouble => double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : 0;
        public float AsFloat => (float)AsDouble;
        public int AsInt => int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i) ? i : (int)AsDouble;
        public virtual bool AsBool => bool.TryParse(Value, out var b) ? b : AsDouble != 0;

        internal abstract void Write(StringBuilder sb);
        public override string ToString() { var sb = new StringBuilder(); Write(sb); return sb.ToString(); }

        // Malformed or empty text gives null (the callers test `== null`).
        public static JSONNode Parse(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return null;
            try
            {
                using var doc = JsonDocument.Parse(text);
                return From(doc.RootElement);
            }
            catch (JsonException) { return null; }
        }

        static JSONNode From(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var o = new JSONObject();
                    foreach (var p in e.EnumerateObject()) o.Add(p.Name, From(p.Value));
                    return o;
                case JsonValueKind.Array:
                    var a = new JSONArray();
                    foreach (var x in e.EnumerateArray()) a.Add(From(x));
                    return a;
                case JsonValueKind.String: return new JSONString(e.GetString());
                case JsonValueKind.Number: return new JSONNumber(e.GetRawText());
                case JsonValueKind.True: return new JSONBool(true);
                case JsonValueKind.False: return new JSONBool(false);
                default: return new JSONNull();
            }
        }

        static bool Nullish(object o) => o is null || (o is JSONNode n && n.IsNull);

        public static bool operator ==(JSONNode a, object b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (Nullish(a) || Nullish(b)) return Nullish(a) && Nullish(b);
            return b switch
            {
                bool v => a.AsBool == v,
                string s => a.Value == s,
                int or long or float or double => a.AsDouble == System.Convert.ToDouble(b),
                _ => false,
            };
        }
        public static bool operator !=(JSONNode a, object b) => !(a == b);

        public static implicit operator string(JSONNode n) => Nullish(n) ? null : n.Value;
        public static implicit operator int(JSONNode n) => n is null ? 0 : n.AsInt;
        /// <summary>
        /// The conversion to bool is explicit in this stub, so a node must be cast to be used as a
        /// bool; SimpleJSON declares it implicit.
        /// </summary>
        public static explicit operator bool(JSONNode n) => n is not null && n.AsBool;
    }

    public class JSONArray : JSONNode, IEnumerable
    {
        readonly List<JSONNode> items = new();
        public override JSONNode this[int index] => index >= 0 && index < items.Count ? items[index] : new JSONLazy();
        public override int Count => items.Count;
        internal void Add(JSONNode node) => items.Add(node ?? new JSONNull());
        public IEnumerator GetEnumerator() => items.GetEnumerator();
        internal override void Write(StringBuilder sb)
        {
            sb.Append('[');
            for (int i = 0; i < items.Count; i++) { if (i > 0) sb.Append(','); items[i].Write(sb); }
            sb.Append(']');
        }
    }

    public class JSONObject : JSONNode
    {
        readonly Dictionary<string, JSONNode> items = new();
        public override JSONNode this[string key] => items.TryGetValue(key, out var n) ? n : new JSONLazy();
        internal void Add(string key, JSONNode node) => items[key] = node ?? new JSONNull();
        public override int Count => items.Count;
        public string[] AllKeys() => items.Keys.ToArray();
        internal override void Write(StringBuilder sb)
        {
            sb.Append('{');
            bool first = true;
            foreach (var kv in items)
            {
                if (!first) sb.Append(',');
                first = false;
                sb.Append(Quote(kv.Key)).Append(':');
                kv.Value.Write(sb);
            }
            sb.Append('}');
        }
    }

    public class JSONString : JSONNode
    {
        readonly string value;
        public JSONString(string value) { this.value = value ?? ""; }
        public override string Value => value;
        internal override void Write(StringBuilder sb) => sb.Append(Quote(value));
    }

    public class JSONNumber : JSONNode
    {
        readonly string text;   // the number as written in the source text
        public JSONNumber(string text) { this.text = text; }
        public override string Value => text;
        internal override void Write(StringBuilder sb) => sb.Append(text);
    }

    public class JSONBool : JSONNode
    {
        readonly bool value;
        public JSONBool(bool value) { this.value = value; }
        public override string Value => value ? "true" : "false";
        public override bool AsBool => value;
        public override double AsDouble => value ? 1 : 0;
        internal override void Write(StringBuilder sb) => sb.Append(Value);
    }

    // A JSON null; like a missing key it equals null, and AsArray/AsObject give empty containers.
    public class JSONNull : JSONNode
    {
        public override bool IsNull => true;
        public override JSONArray AsArray => new JSONArray();
        public override JSONObject AsObject => new JSONObject();
        internal override void Write(StringBuilder sb) => sb.Append("null");
    }

    class JSONLazy : JSONNull
    {
        internal override void Write(StringBuilder sb) { }
    }
}
