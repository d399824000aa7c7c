namespace Culture_Models.Interfaces;

/// <summary>
/// An entity with both the live and the development switch.
/// </summary>
public interface ICosmosActivate : IActive, IDevelopment
{
}
