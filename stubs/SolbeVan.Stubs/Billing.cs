// Stands in for the billing provider (Stripe) that can't be had: the app's api/Stripe/... endpoints that Checkout
// calls, and the provider's payment-intent API that the stand-in Stripe.js SDK (wwwroot/billing/stripe.js) calls
// from the page. It takes no money and answers unpaid: a payment is never confirmed and grants no credits, unless a
// test's own call sets BillingLedger.PaymentsSucceed (no endpoint, setting or key can). Saved cards are kept per user
// as added: a card is added when a payment made with a new card and "save card" succeeds.
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Security.Claims;
using System.Security.Cryptography;

namespace SolbeVan.Stubs;

public class PaymentIntent
{
    public string Id { get; init; } = "";
    public string ClientSecret { get; init; } = "";
    public string UserId { get; init; } = "";
    public string Item { get; set; } = "";
    public bool SaveCard { get; set; }

    /// <summary>
    /// The provider's status names: requires_payment_method until a payment is taken, then succeeded.
    /// </summary>
    public string Status { get; set; } = "requires_payment_method";
}

public record SavedCard(string Id, string Brand, string Last4);

/// <summary>
/// One server's billing state: its payment intents and each user's saved cards, in memory.
/// </summary>
public class BillingLedger
{
    /// <summary>
    /// For tests only (set through Billing.LedgerOf): confirmations then succeed. Nothing else sets it.
    /// </summary>
    public bool PaymentsSucceed { get; set; }

    public ConcurrentDictionary<string, PaymentIntent> Intents { get; } = new();

    private readonly ConcurrentDictionary<string, List<SavedCard>> _cards = new();

    /// <summary>
    /// The user's saved cards (initially none); lock it while using it.
    /// </summary>
    public List<SavedCard> CardsOf(string userId) => _cards.GetOrAdd(userId, _ => new List<SavedCard>());

    /// <summary>
    /// Takes the payment only when PaymentsSucceed is set; otherwise the intent stays unpaid.
    /// </summary>
    public bool Confirm(PaymentIntent intent)
    {
        if (!PaymentsSucceed)
        {
            return false;
        }

        intent.Status = "succeeded";

        return true;
    }
}

public static class Billing
{
    private static readonly ConditionalWeakTable<IServiceProvider, BillingLedger> Ledgers = new();

    /// <summary>
    /// The billing state of the server with these services (the app's, or a test factory's Services).
    /// </summary>
    public static BillingLedger LedgerOf(IServiceProvider services) => Ledgers.GetValue(services, _ => new BillingLedger());

    public static void MapBilling(this WebApplication app)
    {
        var ledger = LedgerOf(app.Services);

        // The app's own billing endpoints, for the signed-in user.
        var stripe = app.MapGroup("api/Stripe").RequireAuthorization();

        stripe.MapPost("create-payment-intent/{item}", (string item, ClaimsPrincipal user) =>
        {
            var id = "pi_" + RandomPart();
            var intent = new PaymentIntent
            {
                Id = id,
                ClientSecret = id + "_secret_" + RandomPart(),
                UserId = UserIdOf(user),
                Item = item
            };
            ledger.Intents[id] = intent;

            return Results.Ok(new { id = intent.Id, clientSecret = intent.ClientSecret });
        });

        stripe.MapPost("updatePayment/{id}/{item}/{saveCard}", (string id, string item, bool saveCard, ClaimsPrincipal user) =>
        {
            if (IntentOf(ledger, id, user) is not { } intent)
            {
                return Results.NotFound();
            }

            intent.Item = item;
            intent.SaveCard = saveCard;

            return Results.Ok();
        });

        // Pay with a saved card.
        stripe.MapPost("confirmPayment/{id}/{cardId}", (string id, string cardId, ClaimsPrincipal user) =>
        {
            var cards = ledger.CardsOf(UserIdOf(user));
            bool known;
            lock (cards)
            {
                known = cards.Any(c => c.Id == cardId);
            }

            if (IntentOf(ledger, id, user) is not { } intent || !known)
            {
                return Results.NotFound();
            }

            return ledger.Confirm(intent)
                ? Results.Ok(new { id = intent.Id, status = intent.Status })
                : Results.Json(new { id = intent.Id, status = intent.Status, error = "Your card was declined." },
                    statusCode: StatusCodes.Status402PaymentRequired);
        });

        stripe.MapGet("getPaymentMethods", (ClaimsPrincipal user) =>
        {
            var cards = ledger.CardsOf(UserIdOf(user));
            lock (cards)
            {
                return Results.Ok(cards.ToList());
            }
        });

        stripe.MapPost("deleteCard/{cardId}", (string cardId, ClaimsPrincipal user) =>
        {
            var cards = ledger.CardsOf(UserIdOf(user));
            lock (cards)
            {
                return cards.RemoveAll(c => c.Id == cardId) > 0 ? Results.Ok() : Results.NotFound();
            }
        });

        // The provider's API as the SDK uses it from the page: no user token, the client secret identifies the intent.
        var provider = app.MapGroup("billing/v1/payment_intents");

        provider.MapGet("{id}", (string id, string? client_secret) =>
            ledger.Intents.TryGetValue(id, out var intent) && intent.ClientSecret == client_secret
                ? Results.Ok(new { id = intent.Id, status = intent.Status })
                : NoSuchIntent());

        // Pay with the card number typed into the SDK's payment element.
        provider.MapPost("{id}/confirm", (string id, ConfirmRequest request) =>
        {
            if (!ledger.Intents.TryGetValue(id, out var intent) || intent.ClientSecret != request.ClientSecret)
            {
                return NoSuchIntent();
            }

            var digits = new string((request.CardNumber ?? "").Where(char.IsDigit).ToArray());
            if (digits.Length < 4)
            {
                return Error(StatusCodes.Status400BadRequest, "validation_error", "Your card number is incomplete.");
            }

            if (!ledger.Confirm(intent))
            {
                return Error(StatusCodes.Status402PaymentRequired, "card_error", "Your card was declined.");
            }

            if (intent.SaveCard)
            {
                var cards = ledger.CardsOf(intent.UserId);
                lock (cards)
                {
                    cards.Add(new SavedCard("pm_" + RandomPart(), BrandOf(digits), digits[^4..]));
                }
            }

            return Results.Ok(new { id = intent.Id, status = intent.Status });
        });
    }

    public record ConfirmRequest(string? ClientSecret, string? CardNumber);

    private static PaymentIntent? IntentOf(BillingLedger ledger, string id, ClaimsPrincipal user) =>
        ledger.Intents.TryGetValue(id, out var intent) && intent.UserId == UserIdOf(user) ? intent : null;

    private static string UserIdOf(ClaimsPrincipal user) => user.FindFirst("oid")?.Value ?? "";

    private static string RandomPart() => Convert.ToHexString(RandomNumberGenerator.GetBytes(12)).ToLowerInvariant();

    private static string BrandOf(string digits) => digits[0] switch
    {
        '4' => "visa",
        '5' => "mastercard",
        '3' => "amex",
        _ => "card"
    };

    private static IResult NoSuchIntent() =>
        Error(StatusCodes.Status404NotFound, "invalid_request_error", "No such payment intent.");

    private static IResult Error(int statusCode, string type, string message) =>
        Results.Json(new { error = new { type, message } }, statusCode: statusCode);
}
