using Bunit;
using Microsoft.Extensions.DependencyInjection;
using SolbeVan.Client.Pages;
using SolbeVan.Stubs;
using Xunit;

namespace SolbeVan.Tests;

/// <summary>
/// Products and checkout (job 17): the tiers, paying with a new or a saved card against the billing
/// stand-in (which answers unpaid unless a test sets PaymentsSucceed), deleting a card, the status page.
/// </summary>
public class CheckoutTests : PageTest
{
    private static readonly SignInUser Paula = new("Paula Payer", "paula@example.org", "Admin");

    private BillingLedger Ledger => Billing.LedgerOf(Server.Services);

    /// <summary>
    /// Checkout calls the billing endpoints with the app's HttpClient, which carries the user's token.
    /// </summary>
    private IRenderedComponent<Checkout> OpenCheckout(string item, HttpClient? http = null)
    {
        Services.AddSingleton(http ?? Server.HttpFor(Paula));
        SignIn(Paula);
        return Render<Checkout>(p => p.Add(c => c.PurchaseItem, item));
    }

    [Fact]
    public void Products_ShowsTheThreeTiers_EachLinkingToItsCheckout()
    {
        SignIn(Paula);

        var page = Render<ProductsPage>();

        Assert.Equal(new[] { "/checkout/item1", "/checkout/item2", "/checkout/item3" },
            page.FindAll("a").Select(a => a.GetAttribute("href")));
    }

    [Fact]
    public async Task Checkout_NewCard_MountsTheFormForANewIntent_AndPayingLeavesItUnpaid()
    {
        var page = OpenCheckout("item2");

        // No saved cards: the new-card form is mounted for the intent the billing made for this user.
        Eventually(() => JSInterop.VerifyInvoke("Stripe.MountPaymentElement"));
        var mount = JSInterop.VerifyInvoke("Stripe.MountPaymentElement");
        var intent = Assert.Single(Ledger.Intents.Values);
        Assert.Equal(intent.ClientSecret, mount.Arguments[0]);
        Assert.Equal(Paula.Oid, intent.UserId);
        Assert.Empty(page.FindAll("input[name=Card]"));
        Assert.Contains("$1000", page.Find("table.checkoutTotal").TextContent);

        await page.Find("#saveCardBool").ChangeAsync(new() { Value = true });
        await page.Find("#submit").ClickAsync(new());

        // The intent is updated with the item and the save flag, the glue confirms the card, then reads the status.
        Eventually(() => JSInterop.VerifyInvoke("Stripe.GetPaymentStatus"));
        Assert.Equal(Paula.Email, JSInterop.VerifyInvoke("Stripe.SubmitPayment").Arguments[0]);
        Assert.Equal(intent.ClientSecret, JSInterop.VerifyInvoke("Stripe.GetPaymentStatus").Arguments[0]);
        Assert.True(intent.SaveCard);
        Assert.Equal("item2", intent.Item);
        Assert.Equal("requires_payment_method", intent.Status);
    }

    [Fact]
    public async Task Checkout_SavedCard_IsPreselected_AndItsPaymentIsTakenOnlyWhenTheBillingTakesIt()
    {
        Ledger.CardsOf(Paula.Oid).Add(new SavedCard("pm_visa", "visa", "4242"));
        var page = OpenCheckout("item1");
        page.WaitForAssertion(() => Assert.Contains("visa **** **** **** 4242", page.Markup), Wait);
        Assert.True(page.FindAll("input[name=Card]")[0].HasAttribute("checked"));
        var intent = Assert.Single(Ledger.Intents.Values);

        await page.Find("#submit").ClickAsync(new());

        // Declined: the intent stays unpaid and the page asks for its status; no new-card confirmation.
        Eventually(() => JSInterop.VerifyInvoke("Stripe.GetPaymentStatus"));
        Assert.Equal("requires_payment_method", intent.Status);
        JSInterop.VerifyNotInvoke("Stripe.SubmitPayment");

        Ledger.PaymentsSucceed = true;
        await page.Find("#submit").ClickAsync(new());

        Eventually(() => Assert.Equal("succeeded", intent.Status));
    }

    [Fact]
    public async Task Checkout_DeleteCard_RemovesItFromTheListAndFromTheBilling()
    {
        Ledger.CardsOf(Paula.Oid).AddRange([new SavedCard("pm_visa", "visa", "4242"), new SavedCard("pm_mc", "mastercard", "4444")]);
        var page = OpenCheckout("item3");
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll(".deleteCard").Count), Wait);

        await page.FindAll(".deleteCard")[0].ClickAsync(new());

        page.WaitForAssertion(() => Assert.Single(page.FindAll(".deleteCard")), Wait);
        Assert.DoesNotContain("4242", page.Markup);
        Assert.Equal("pm_mc", Assert.Single(Ledger.CardsOf(Paula.Oid)).Id);
    }

    [Fact]
    public async Task Checkout_DeletingTheLastCard_OffersANewCard_AndAPaymentThatCannotReachTheServerShowsTheError()
    {
        Ledger.CardsOf(Paula.Oid).Add(new SavedCard("pm_visa", "visa", "4242"));
        var page = OpenCheckout("item1", UnreachableAt("updatePayment"));
        page.WaitForAssertion(() => Assert.Single(page.FindAll(".deleteCard")), Wait);
        WaitUntilLoaded();

        await page.Find(".deleteCard").ClickAsync(new());

        // No saved card is left, so the new-card form takes its place.
        page.WaitForAssertion(() => Assert.Single(page.FindAll("#saveCardBool")), Wait);
        Eventually(() => JSInterop.VerifyInvoke("Stripe.MountPaymentElement"));

        await page.Find("#submit").ClickAsync(new());

        page.WaitForAssertion(() => Assert.Equal("The connection was lost.", page.Find(".overlay p.pre-wrap").TextContent), Wait);
        Assert.Equal("requires_payment_method", Assert.Single(Ledger.Intents.Values).Status);
    }

    /// <summary>
    /// Paula's client, whose requests to the path fail as they do when the server cannot be reached.
    /// </summary>
    private HttpClient UnreachableAt(string path)
    {
        var http = Server.CreateDefaultClient(new Unreachable(path));
        http.DefaultRequestHeaders.Authorization = Server.HttpFor(Paula).DefaultRequestHeaders.Authorization;
        return http;
    }

    private sealed class Unreachable(string path) : DelegatingHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) =>
            request.RequestUri!.AbsolutePath.Contains(path)
                ? throw new HttpRequestException("The connection was lost.")
                : base.SendAsync(request, cancellationToken);
    }

    [Fact]
    public void PaymentStatus_LeavesTheStatusToTheGlue()
    {
        var page = Render<PaymentStatus>();

        JSInterop.VerifyInvoke("Stripe.CheckPaymentStatus");
        Assert.Empty(page.Find("#paymentStatus").TextContent);
    }
}
