// Stands in for the backend's deep-link service on save: an experience, sound, outing or business location stored
// without a deep link, or with this service's link made from another id (a copy saved under a new id), gets its link
// into the app, made from its id (the QR codes and in-app links of the view pages show it).
using System.Text.Json.Nodes;

namespace SolbeVan.Stubs;

public static class DeepLinks
{
    private static readonly HashSet<string> Linked = new(StringComparer.OrdinalIgnoreCase)
    {
        "Experience", "Sound", "Outing", "BusinessLocation"
    };

    public static void Fill(string type, string id, JsonNode entity)
    {
        var prefix = $"https://www.culture-tours.example/{type.ToLowerInvariant()}/";
        var current = entity["deepLink"]?.GetValue<string>();
        if (Linked.Contains(type) && (string.IsNullOrEmpty(current) || current.StartsWith(prefix)))
        {
            entity["deepLink"] = prefix + id;
        }
    }
}
