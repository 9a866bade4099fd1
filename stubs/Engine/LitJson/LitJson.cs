// Stand-in for the LitJson plug-in: JsonData trees and JsonMapper, read with System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace LitJson
{
    public class JsonException : ApplicationException
    {
        public JsonException(string message, Exception inner) : base(message, inner) { }
    }

    // A JSON value: an object (reading a missing key throws KeyNotFoundException; a JSON null reads as a null
    // reference), an array, or a string/int/long/double/bool. A new JsonData becomes an array on Add and an object on
    // a key's set.
    public class JsonData : IDictionary
    {
        object scalar;
        List<JsonData> list;
        Dictionary<string, JsonData> dict;

        public JsonData() { }
        JsonData(object scalar) { this.scalar = scalar; }

        public bool IsArray => list != null;
        public int Count => list != null ? list.Count : Dict.Count;

        Dictionary<string, JsonData> Dict => dict ??= list == null && scalar == null
            ? new Dictionary<string, JsonData>()
            : throw new InvalidOperationException("Instance of JsonData is not a dictionary");
        List<JsonData> List => list ??= dict == null && scalar == null
            ? new List<JsonData>()
            : throw new InvalidOperationException("Instance of JsonData is not a list");

        public JsonData this[string key] { get => Dict[key]; set => Dict[key] = value; }
        public JsonData this[int index] => List[index];
        public int Add(JsonData item) { List.Add(item); return List.Count - 1; }

        public static implicit operator JsonData(string v) => new JsonData(v);
        public static implicit operator JsonData(int v) => new JsonData(v);
        /// <summary>
        /// Unlike LitJson, which throws when the value is a double, this stub converts a double
        /// with Convert.ToInt32, which rounds halves to even, so 2.5 gives 2 and 3.5 gives 4.
        /// </summary>
        public static explicit operator int(JsonData d) => d.scalar is int or long or double ? Convert.ToInt32(d.scalar) : throw new InvalidCastException("Instance of JsonData doesn't hold an int");
        public static explicit operator bool(JsonData d) => d.scalar is bool b ? b : throw new InvalidCastException("Instance of JsonData doesn't hold a boolean");

        public string ToJson() => JsonMapper.ToJson(this);
        public override string ToString() => list != null ? "JsonData array" : dict != null ? "JsonData object"
            : scalar is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : scalar?.ToString() ?? "";

        internal static JsonData From(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var o = new JsonData();
                    foreach (var p in e.EnumerateObject()) o[p.Name] = From(p.Value);
                    return o;
                case JsonValueKind.Array:
                    var a = new JsonData();
                    a.list = new List<JsonData>();
                    foreach (var x in e.EnumerateArray()) a.list.Add(From(x));
                    return a;
                case JsonValueKind.String: return new JsonData(e.GetString());
                case JsonValueKind.Number:
                    if (e.TryGetInt32(out var i)) return new JsonData(i);
                    if (e.TryGetInt64(out var l)) return new JsonData(l);
                    return new JsonData(e.GetDouble());
                case JsonValueKind.True: return new JsonData(true);
                case JsonValueKind.False: return new JsonData(false);
                default: return null;
            }
        }

        internal void Write(StringBuilder sb)
        {
            if (list != null) JsonMapper.WriteValue(sb, list);
            else if (dict != null) JsonMapper.WriteValue(sb, dict);
            else JsonMapper.WriteValue(sb, scalar);
        }

        // IDictionary over the object's members (callers test keys with ((IDictionary)data).Contains(key)).
        IDictionary D => Dict;
        bool IDictionary.Contains(object key) => D.Contains(key);
        void IDictionary.Add(object key, object value) => D.Add(key, value);
        void IDictionary.Clear() => D.Clear();
        void IDictionary.Remove(object key) => D.Remove(key);
        object IDictionary.this[object key] { get => D[key]; set => D[key] = value; }
        ICollection IDictionary.Keys => D.Keys;
        ICollection IDictionary.Values => D.Values;
        bool IDictionary.IsFixedSize => false;
        bool IDictionary.IsReadOnly => false;
        IDictionaryEnumerator IDictionary.GetEnumerator() => D.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => list != null ? list.GetEnumerator() : D.GetEnumerator();
        void ICollection.CopyTo(Array array, int index) => D.CopyTo(array, index);
        bool ICollection.IsSynchronized => false;
        object ICollection.SyncRoot => this;
    }

    public static class JsonMapper
    {
        // Malformed text throws LitJson.JsonException.
        public static JsonData ToObject(string json)
        {
            try
            {
                using var doc = JsonDocument.Parse(json);
                return JsonData.From(doc.RootElement);
            }
            catch (System.Text.Json.JsonException e) { throw new JsonException(e.Message, e); }
        }

        // Writes an object's public fields and properties, lists and arrays, dictionaries; enums as numbers.
        public static string ToJson(object obj)
        {
            var sb = new StringBuilder();
            WriteValue(sb, obj);
            return sb.ToString();
        }

        static readonly JsonSerializerOptions Esc = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        internal static void WriteValue(StringBuilder sb, object v)
        {
            switch (v)
            {
                case null: sb.Append("null"); return;
                case JsonData d: d.Write(sb); return;
                case string s: sb.Append(JsonSerializer.Serialize(s, Esc)); return;
                case bool b: sb.Append(b ? "true" : "false"); return;
                case char c: sb.Append(JsonSerializer.Serialize(c.ToString(), Esc)); return;
                case Enum e: sb.Append(Convert.ToInt64(e).ToString(CultureInfo.InvariantCulture)); return;
                case float f: sb.Append(f.ToString("R", CultureInfo.InvariantCulture)); return;
                case double dbl: sb.Append(dbl.ToString("R", CultureInfo.InvariantCulture)); return;
                case IFormattable n when v.GetType().IsPrimitive || v is decimal: sb.Append(n.ToString(null, CultureInfo.InvariantCulture)); return;
                case IDictionary dict:
                    sb.Append('{');
                    bool first = true;
                    foreach (DictionaryEntry kv in dict)
                    {
                        if (!first) sb.Append(',');
                        first = false;
                        sb.Append(JsonSerializer.Serialize(kv.Key.ToString(), Esc)).Append(':');
                        WriteValue(sb, kv.Value);
                    }
                    sb.Append('}');
                    return;
                case IEnumerable seq:
                    sb.Append('[');
                    bool firstItem = true;
                    foreach (var item in seq)
                    {
                        if (!firstItem) sb.Append(',');
                        firstItem = false;
                        WriteValue(sb, item);
                    }
                    sb.Append(']');
                    return;
            }
            sb.Append('{');
            bool firstMember = true;
            void Member(string name, object value)
            {
                if (!firstMember) sb.Append(',');
                firstMember = false;
                sb.Append(JsonSerializer.Serialize(name, Esc)).Append(':');
                WriteValue(sb, value);
            }
            var type = v.GetType();
            foreach (var p in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                if (p.CanRead && p.GetIndexParameters().Length == 0) Member(p.Name, p.GetValue(v));
            foreach (var f in type.GetFields(BindingFlags.Public | BindingFlags.Instance)) Member(f.Name, f.GetValue(v));
            sb.Append('}');
        }
    }
}
