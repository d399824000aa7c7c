using System.Text.Json.Serialization;
using Culture_Models.Models;

namespace Culture_Models.Interfaces;

/// <summary>
/// An entity stored in its own document and addressed by Id. A value typed as this interface (a
/// moderated copy's Entity, the entities an onboarding created) keeps its concrete type in JSON.
/// </summary>
[JsonPolymorphic]
[JsonDerivedType(typeof(Experience), "experience")]
[JsonDerivedType(typeof(Sound), "sound")]
[JsonDerivedType(typeof(Outing), "outing")]
[JsonDerivedType(typeof(Gathering), "gathering")]
[JsonDerivedType(typeof(BusinessLocation), "businessLocation")]
[JsonDerivedType(typeof(MapPoint), "mapPoint")]
[JsonDerivedType(typeof(WalkingTour), "walkingTour")]
public interface ICosmosEntity
{
    string Id { get; set; }
}
