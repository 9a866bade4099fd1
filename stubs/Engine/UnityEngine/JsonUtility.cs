// Stand-in for Unity's UnityEngine.JsonUtility: JSON of public/[SerializeField] fields of [Serializable] types, Unity's rules.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static readonly JsonSerializerOptions Esc = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        static readonly JsonSerializerOptions Pretty = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping, WriteIndented = true };

        public static string ToJson(object obj) => obj == null ? "" : Write(new StringBuilder(), obj, obj.GetType(), 0).ToString();

        /// <summary>
        /// System.Text.Json does the indenting here and uses two spaces, while Unity indents
        /// pretty-printed JSON by four.
        /// </summary>
        public static string ToJson(object obj, bool prettyPrint)
        {
            string json = ToJson(obj);
            if (!prettyPrint || json == "") return json;
            using var doc = JsonDocument.Parse(json);
            return JsonSerializer.Serialize(doc.RootElement, Pretty);
        }

        // Fields missing from the text keep the values the new object starts with; malformed text throws ArgumentException.
        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json)) return default;
            try
            {
                using var doc = JsonDocument.Parse(json);
                // T is not checked here: this stub creates MonoBehaviour and ScriptableObject
                // types with Activator.CreateInstance like any other type, whereas Unity throws
                // ArgumentException for them.
                return (T)Read(doc.RootElement, typeof(T), Activator.CreateInstance(typeof(T), true));
            }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
        }

        static bool IsObjectType(Type t) =>
            !t.IsPrimitive && !t.IsEnum && t != typeof(string) && !t.IsAbstract && !t.IsInterface && !(t.Namespace ?? "").StartsWith("System")
            && ((t.Attributes & TypeAttributes.Serializable) != 0 || (t.IsValueType && t.Namespace == "UnityEngine"));

        static Type ElementType(Type t) =>
            t.IsArray && t.GetArrayRank() == 1 ? t.GetElementType()
            : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;

        static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            var e = ElementType(t);
            if (e != null) return ElementType(e) == null && IsSerializable(e);
            return IsObjectType(t);
        }

        // The fields Unity writes, base class fields first.
        static IEnumerable<FieldInfo> Fields(Type t)
        {
            if (t.BaseType != null && t.BaseType != typeof(object) && t.BaseType != typeof(ValueType))
                foreach (var f in Fields(t.BaseType)) yield return f;
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsInitOnly && !f.IsNotSerialized && IsSerializable(f.FieldType))
                    yield return f;
        }

        static StringBuilder Write(StringBuilder sb, object v, Type t, int depth)
        {
            if (t == typeof(string)) return sb.Append(JsonSerializer.Serialize((string)v ?? "", Esc));
            if (t == typeof(bool)) return sb.Append((bool)v ? "true" : "false");
            if (t == typeof(float)) return sb.Append(((float)v).ToString("R", CultureInfo.InvariantCulture));
            if (t == typeof(double)) return sb.Append(((double)v).ToString("R", CultureInfo.InvariantCulture));
            if (t == typeof(char)) return sb.Append((int)(char)v);
            if (t.IsEnum) return sb.Append(Convert.ToInt64(v).ToString(CultureInfo.InvariantCulture));
            if (t.IsPrimitive) return sb.Append(((IFormattable)v).ToString(null, CultureInfo.InvariantCulture));
            var elem = ElementType(t);
            if (elem != null)
            {
                sb.Append('[');
                int i = 0;
                if (v != null)
                    foreach (var item in (IEnumerable)v) { if (i++ > 0) sb.Append(','); Write(sb, item, elem, depth + 1); }
                return sb.Append(']');
            }
            sb.Append('{');
            if (depth <= 10)   // Unity's depth limit for nested objects
            {
                v ??= Activator.CreateInstance(t, true);   // a null field is written as a new object
                bool first = true;
                foreach (var f in Fields(t))
                {
                    if (!first) sb.Append(',');
                    first = false;
                    sb.Append(JsonSerializer.Serialize(f.Name, Esc)).Append(':');
                    Write(sb, f.GetValue(v), f.FieldType, depth + 1);
                }
            }
            return sb.Append('}');
        }

        static object Read(JsonElement e, Type t, object current)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.String when t == typeof(string): return e.GetString();
                case JsonValueKind.True or JsonValueKind.False when t == typeof(bool): return e.GetBoolean();
                case JsonValueKind.Number when t.IsEnum: return Enum.ToObject(t, e.GetInt64());
                case JsonValueKind.Number when t.IsPrimitive && t != typeof(bool):
                    return Convert.ChangeType(t == typeof(float) || t == typeof(double) ? e.GetDouble() : e.GetDecimal(), t, CultureInfo.InvariantCulture);
                case JsonValueKind.Array when ElementType(t) != null:
                    var elem = ElementType(t);
                    var items = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elem));
                    foreach (var x in e.EnumerateArray()) items.Add(Read(x, elem, null));
                    if (!t.IsArray) return items;
                    var arr = Array.CreateInstance(elem, items.Count);
                    items.CopyTo(arr, 0);
                    return arr;
                case JsonValueKind.Object when current != null || IsObjectType(t):
                    var obj = current ?? Activator.CreateInstance(t, true);
                    foreach (var f in Fields(t))
                        if (e.TryGetProperty(f.Name, out var fe)) f.SetValue(obj, Read(fe, f.FieldType, f.GetValue(obj)));
                    return obj;
            }
            return current;   // a value of the wrong kind leaves the field as it was
        }
    }
}
