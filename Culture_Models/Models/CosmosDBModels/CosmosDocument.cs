using Culture_Models.Interfaces;

namespace Culture_Models.Models.CosmosDBModels;

/// <summary>
/// Base of the account and moderation documents. A new document gets its id on the client, so it
/// can be referenced (made the active team, opened in an editor) as soon as it is saved.
/// </summary>
public abstract class CosmosDocument : ICosmosEntity
{
    public string Id { get; set; } = Guid.NewGuid().ToString();
}
