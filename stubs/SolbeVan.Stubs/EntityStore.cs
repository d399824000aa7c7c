// Stands in for the backend's database (one Cosmos DB container per entity type): keeps each entity's JSON as the
// client sent it, in memory, keyed by type name and the JSON "id".
using System.Text.Json.Nodes;

namespace SolbeVan.Stubs;

public class EntityStore
{
    private readonly Dictionary<string, Dictionary<string, JsonNode>> _types = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Adds the entity or replaces the stored one with the same id.
    /// </summary>
    public void Save(string type, string id, JsonNode entity)
    {
        lock (_types)
        {
            if (!_types.TryGetValue(type, out var items))
            {
                items = new Dictionary<string, JsonNode>();
                _types[type] = items;
            }

            items[id] = entity;
        }
    }

    public JsonNode? Get(string type, string id)
    {
        lock (_types)
        {
            return _types.TryGetValue(type, out var items) && items.TryGetValue(id, out var entity)
                ? entity.DeepClone()
                : null;
        }
    }

    public List<JsonNode> All(string type)
    {
        lock (_types)
        {
            return _types.TryGetValue(type, out var items)
                ? items.Values.Select(e => e.DeepClone()).ToList()
                : new List<JsonNode>();
        }
    }

    public bool Delete(string type, string id)
    {
        lock (_types)
        {
            return _types.TryGetValue(type, out var items) && items.Remove(id);
        }
    }
}
