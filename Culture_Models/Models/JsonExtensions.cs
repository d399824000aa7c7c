using System.Text.Json;
using System.Text.Json.Serialization;

namespace Culture_Models.Models;

/// <summary>
/// JSON helpers with the same conventions as the API: camelCase names, case-insensitive reading,
/// enums as camelCase strings.
/// </summary>
public static class JsonExtensions
{
    private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web)
    {
        Converters = { new JsonStringEnumConverter(JsonNamingPolicy.CamelCase) }
    };

    /// <summary>
    /// Serializes with the object's runtime type, so derived members are included.
    /// </summary>
    public static string ToJson<T>(this T obj)
    {
        return obj == null ? "null" : JsonSerializer.Serialize(obj, obj.GetType(), Options);
    }

    public static T? FromJson<T>(this string json)
    {
        return JsonSerializer.Deserialize<T>(json, Options);
    }

    /// <summary>
    /// An independent copy made by a JSON round trip through the runtime type.
    /// </summary>
    public static T DeepCopy<T>(this T obj)
    {
        if (obj == null)
        {
            return obj;
        }

        var type = obj.GetType();

        return (T)JsonSerializer.Deserialize(JsonSerializer.Serialize(obj, type, Options), type, Options)!;
    }
}
