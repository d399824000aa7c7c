using Culture_Models.Models.CosmosDBModels;

namespace Culture_Models.Models;

/// <summary>
/// A team of users that owns content and holds the credits spent on publishing.
/// </summary>
public class TeamData : CosmosDocument
{
    public string Name { get; set; } = string.Empty;

    public string? LogoUrl { get; set; }

    public string? LinkUrl { get; set; }

    /// <summary>
    /// Logos of partners shown alongside the team.
    /// </summary>
    public List<SupportedLogoUrls> SupportedLogoUrls { get; set; } = new();

    public Address? Address { get; set; }

    public int Credits { get; set; }

    /// <summary>
    /// The team's id in the analytics service; 0 when it has none.
    /// </summary>
    public int GrafanaId { get; set; }
}
