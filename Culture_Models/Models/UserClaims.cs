using Culture_Models.Models.CosmosDBModels;

namespace Culture_Models.Models;

/// <summary>
/// A dashboard user: the identity claims plus the access the user has been given.
/// </summary>
public class UserClaims : CosmosDocument
{
    public string DisplayName { get; set; } = string.Empty;

    public string Email { get; set; } = string.Empty;

    public string CompanyName { get; set; } = string.Empty;

    /// <summary>
    /// "SuperUser", "Admin", "User" or "Guest".
    /// </summary>
    public string Role { get; set; } = string.Empty;

    public string StripeId { get; set; } = string.Empty;

    public bool ExperienceAccess { get; set; }

    public bool SoundAccess { get; set; }

    public bool OutingAccess { get; set; }

    public bool GatheringAccess { get; set; }

    public int TeamId { get; set; }

    /// <summary>
    /// Id of the user's active team; null or empty when none is active.
    /// </summary>
    public string? Team { get; set; }
}
