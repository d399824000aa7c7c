namespace Culture_Models.Interfaces;

/// <summary>
/// An entity that can be shown as a QR code. The code carries the entity's deep link.
/// </summary>
public interface IQrCode : IDeepLink
{
    enum Type
    {
    }
}
