using System.Text.Json.Serialization;
using Culture_Models.Models.CosmosDBModels;

namespace Culture_Models.Models;

/// <summary>
/// A record kept for one user. The records are stored and loaded together, so each one carries
/// its concrete type in JSON.
/// </summary>
[JsonPolymorphic]
[JsonDerivedType(typeof(VisitorOnboardingProgress), "visitorOnboardingProgress")]
[JsonDerivedType(typeof(ResidentOnboardingProgress), "residentOnboardingProgress")]
public abstract class UserData : CosmosDocument
{
    public string UserId { get; set; } = string.Empty;
}
