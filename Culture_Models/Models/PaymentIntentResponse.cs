namespace Culture_Models.Models;

/// <summary>
/// The payment intent the billing service created for a purchase. The client secret lets the
/// browser confirm it and read its status.
/// </summary>
public class PaymentIntentResponse
{
    public string Id { get; set; } = string.Empty;

    public string ClientSecret { get; set; } = string.Empty;
}
