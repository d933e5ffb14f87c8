// Stand-in for MiniJSON (third-party, not served here): hands on to System.Text.Json.
using System.Linq;
using System.Text.Json;

namespace MiniJSON
{
    /// <summary>
    /// Deserialize throws on a null string here, as JsonDocument.Parse does, while MiniJSON's
    /// Deserialize returns null for it.
    /// </summary>
    public static class Json
    {
        public static string Serialize(object obj) => JsonSerializer.Serialize(obj);

        // Objects become Dictionary<string, object>, arrays List<object>, numbers long or double.
        public static object Deserialize(string json) => Convert(JsonDocument.Parse(json).RootElement);

        static object Convert(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    return e.EnumerateObject().ToDictionary(p => p.Name, p => Convert(p.Value));
                case JsonValueKind.Array:
                    return e.EnumerateArray().Select(Convert).ToList();
                case JsonValueKind.String:
                    return e.GetString();
                case JsonValueKind.Number:
                    return e.TryGetInt64(out long l) ? l : e.GetDouble();
                case JsonValueKind.True:
                case JsonValueKind.False:
                    return e.GetBoolean();
                default:
                    return null;
            }
        }
    }
}
