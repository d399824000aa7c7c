namespace Culture_Models.Models;

/// <summary>
/// A card the customer saved with the billing service, as listed at checkout.
/// </summary>
public class CreditCard
{
    public string Id { get; set; } = string.Empty;

    public string Brand { get; set; } = string.Empty;

    public string Last4 { get; set; } = string.Empty;
}
