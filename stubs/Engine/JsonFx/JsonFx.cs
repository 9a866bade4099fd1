// Stand-in for the JsonFx plug-in (JsonFx.Json): reads and writes objects' public fields and properties with System.Text.Json.
using System.Text.Encodings.Web;
using System.Text.Json;

namespace JsonFx.Json
{
    static class Options
    {
        internal static readonly JsonSerializerOptions Value = new() { IncludeFields = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    }

    public static class JsonReader
    {
        // Member names match exactly; malformed text throws System.Text.Json.JsonException.
        public static T Deserialize<T>(string value) => JsonSerializer.Deserialize<T>(value, Options.Value);
    }

    public static class JsonWriter
    {
        public static string Serialize(object value) => JsonSerializer.Serialize(value, value?.GetType() ?? typeof(object), Options.Value);
    }
}
