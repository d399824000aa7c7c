/*
 * Renders a checkout page for the item named in the URL and pays for it through Stripe endpoints
 * on the app's API and through Stripe JavaScript functions. OnInitializedAsync creates a payment
 * intent and loads the saved cards into fields. BuildRenderTree reads those fields, and the radio,
 * delete and checkbox handlers change them. SubmitPayment first posts an update of the intent with
 * the item and the save flag. It then confirms the payment in JavaScript for a new card or through
 * the API for a saved card, and finally asks JavaScript for the status. Failures passed to
 * ShowHttpError appear in the HttpError popup.
 */
using Culture_Models.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Net;
using System.Net.Http.Json;

namespace SolbeVan.Client.Pages {
    [Authorize]
    [Route("/checkout/{PurchaseItem}")]
    public class Checkout : ComponentBase {
        /// <summary>
        /// Blazor CSS isolation scope attribute, added to each element built here. The same text is
        /// also written literally into the markup strings below, so both must change together or
        /// the scoped styles stop matching.
        /// </summary>
        private const string ScopeAttribute = "b-d7q7pnuwsb";

        /// <summary>
        /// Null means new-card mode. SubmitPayment picks the JavaScript path by testing this for
        /// null, not by reading selectedNewCard, so SetCardInfo and SetSelectedCard set the two
        /// together.
        /// </summary>
        private CreditCard? _selectedCard;
        /// <summary>
        /// Bound to the save checkbox, which renders only in new-card mode. It goes into the update
        /// URL as True or False.
        /// </summary>
        private bool _saveCard;

        [Inject]
        private Handlers.DataBaseHandler DataHandler { get; set; } = default!;
        [Inject]
        private IJSRuntime JSRuntime { get; set; } = default!;
        [Inject]
        private HttpClient Http { get; set; } = default!;
        [Parameter]
        public string PurchaseItem { get; set; } = string.Empty;
        /// <summary>
        /// Replaced as a whole in OnInitializedAsync. DeleteCard removes entries by reference, and
        /// the first entry is always the default selection.
        /// </summary>
        private List<CreditCard> _creditCards = new List<CreditCard>();
        /// <summary>
        /// Starts as an empty response so the page can render, and the submit URLs can be built,
        /// before or without a successful create.
        /// </summary>
        private PaymentIntentResponse PaymentIntent { get; set; } = new PaymentIntentResponse();
        /// <summary>
        /// When true, the CustomerPaymentCard component and the save checkbox render.
        /// </summary>
        private bool selectedNewCard;
        /// <summary>
        /// Passed to HttpError as ErrorHidden. ShowHttpError clears it, and the popup's close
        /// callback sets it back.
        /// </summary>
        private bool HttpErrorHidden { get; set; } = true;
        private Handlers.SharedConstants.SyncRequestResponse? HttpErrorResult { get; set; }

        /// <summary>
        /// Builds the markup by hand. Each sequence number is a fixed literal tied to its code
        /// position, so every foreach iteration reuses 39 to 59 and the diff matches elements by
        /// position. Any new element needs its own new literal numbers.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder) {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder => {
                titleBuilder.AddContent(2, "Checkout");
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\n\n");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "list-spacer");
            builder.AddAttribute(6, ScopeAttribute);
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "d-flex justify-content-around");
            builder.AddAttribute(9, ScopeAttribute);
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class");
            builder.AddAttribute(12, ScopeAttribute);
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "productCard m-3");
            builder.AddAttribute(15, ScopeAttribute);
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, ScopeAttribute);

            // Example: "item3" renders Item 3, the 3000-token monthly text and $1000/Month. There
            // is no default case, so an unknown item leaves the inner div empty.
            switch (PurchaseItem) {
                case "item1":
                    builder.AddMarkupContent(18, "<h4 b-d7q7pnuwsb>Item 1</h4>\n                            ");
                    builder.AddMarkupContent(19, "<p b-d7q7pnuwsb>One Time Purchase 1000 Tokens</p>\n                            ");
                    builder.AddMarkupContent(20, "<h5 b-d7q7pnuwsb>$500</h5>");
                    break;
                case "item2":
                    builder.AddMarkupContent(21, "<h4 b-d7q7pnuwsb>Item 2</h4>\n                            ");
                    builder.AddMarkupContent(22, "<p b-d7q7pnuwsb>One Time Purchase 2000 Tokens</p>\n                            ");
                    builder.AddMarkupContent(23, "<h5 b-d7q7pnuwsb>$1000</h5>");
                    break;
                case "item3":
                    builder.AddMarkupContent(24, "<h4 b-d7q7pnuwsb>Item 3</h4>\n                            ");
                    builder.AddMarkupContent(25, "<p b-d7q7pnuwsb>Monthly Subscription 3000 Tokens per Month</p>\n                            ");
                    builder.AddMarkupContent(26, "<h5 b-d7q7pnuwsb>$1000/Month</h5>");
                    break;
                case "item4":
                    builder.AddMarkupContent(27, "<h4 b-d7q7pnuwsb>Item 4</h4>\n                            ");
                    builder.AddMarkupContent(28, "<p b-d7q7pnuwsb>Monthly Subscription 5000 Tokens per Month</p>\n                            ");
                    builder.AddMarkupContent(29, "<h5 b-d7q7pnuwsb>$1500/Month</h5>");
                    break;
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(30, "\n        ");
            builder.OpenElement(31, "div");
            builder.AddAttribute(32, ScopeAttribute);
            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "id", "paymentForm");
            builder.AddAttribute(35, ScopeAttribute);

            // With no saved cards the radio list is skipped entirely; OnInitializedAsync, or
            // DeleteCard for the last card, has already switched to new-card mode in that case.
            if (_creditCards.Count > 0) {
                builder.OpenElement(36, "div");
                builder.AddAttribute(37, "class", "w-100");
                builder.AddAttribute(38, ScopeAttribute);

                // Only the first radio renders checked, matching the _creditCards[0] default
                // chosen in OnInitializedAsync and in DeleteCard.
                var isFirst = true;
                foreach (var card in _creditCards) {
                    builder.OpenElement(39, "div");
                    builder.AddAttribute(40, "class", "m-2");
                    builder.AddAttribute(41, ScopeAttribute);
                    builder.OpenElement(42, "input");
                    builder.AddAttribute(43, "type", "radio");
                    builder.AddAttribute(44, "name", "Card");
                    builder.AddAttribute(45, "checked", isFirst);
                    // The foreach variable is a fresh one for each iteration, so each radio's
                    // lambda selects its own card.
                    builder.AddAttribute(46, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => SetSelectedCard(card)));
                    builder.AddAttribute(47, ScopeAttribute);
                    builder.CloseElement();
                    builder.AddMarkupContent(48, "\n                                    ");
                    builder.OpenElement(49, "label");
                    builder.AddAttribute(50, ScopeAttribute);
                    builder.AddContent(51, card.Brand);
                    builder.AddContent(52, " **** **** **** ");
                    builder.AddContent(53, card.Last4);
                    builder.CloseElement();
                    builder.AddMarkupContent(54, "\n                                    ");
                    builder.OpenElement(55, "span");
                    builder.AddAttribute(56, "class", "deleteCard");
                    // Deleting the selected card selects the first card left, or new-card mode when
                    // none is left.
                    builder.AddAttribute(57, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteCard(card)));
                    builder.AddAttribute(58, ScopeAttribute);
                    builder.AddContent(59, "delete");
                    builder.CloseElement();
                    builder.CloseElement();
                    isFirst = false;
                }

                // The new-card radio shares the "Card" group name with the saved cards, so
                // choosing it unchecks them; SetCardInfo then clears _selectedCard.
                builder.OpenElement(60, "div");
                builder.AddAttribute(61, "class", "m-2");
                builder.AddAttribute(62, ScopeAttribute);
                builder.OpenElement(63, "input");
                builder.AddAttribute(64, "type", "radio");
                builder.AddAttribute(65, "name", "Card");
                builder.AddAttribute(66, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, SetCardInfo));
                builder.AddAttribute(67, ScopeAttribute);
                builder.CloseElement();
                builder.AddMarkupContent(68, "\n                            ");
                builder.AddMarkupContent(69, "<label b-d7q7pnuwsb>New Credit Card</label>");
                builder.CloseElement();
                builder.CloseElement();
            }

            // This block renders only after OnInitializedAsync has set selectedNewCard at its end.
            // By then the component receives the created intent, or the empty one if the create
            // failed.
            if (selectedNewCard) {
                builder.OpenComponent<Shared.CustomerPaymentCard>(70);
                builder.AddAttribute(71, "PaymentIntent", PaymentIntent);
                builder.CloseComponent();
                builder.AddMarkupContent(72, "\n                    ");
                builder.OpenElement(73, "div");
                builder.AddAttribute(74, "class");
                builder.AddAttribute(75, ScopeAttribute);
                builder.OpenElement(76, "div");
                builder.AddAttribute(77, "class", "form-check");
                builder.AddAttribute(78, ScopeAttribute);
                builder.OpenElement(79, "input");
                builder.AddAttribute(80, "class", "form-check-input");
                builder.AddAttribute(81, "type", "checkbox");
                builder.AddAttribute(82, "value", "");
                builder.AddAttribute(83, "id", "saveCardBool");
                // Expanded form of a checkbox bind: FormatValue writes the current value, the
                // onchange binder stores the new one in _saveCard, and SetUpdatesAttributeName
                // tells the renderer that the browser itself updates checked.
                builder.AddAttribute(84, "checked", BindConverter.FormatValue(_saveCard));
                builder.AddAttribute(85, "onchange", EventCallback.Factory.CreateBinder(this, value => _saveCard = value, _saveCard));
                builder.SetUpdatesAttributeName("checked");
                builder.AddAttribute(86, ScopeAttribute);
                builder.CloseElement();
                builder.AddMarkupContent(87, "\n                            ");
                builder.AddMarkupContent(88, "<label class=\"form-check-label\" for=\"saveCardBool\" b-d7q7pnuwsb>\n                                Save Credit Card for future use\n                            </label>");
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(89, "table");
            builder.AddAttribute(90, "class", "checkoutTotal");
            builder.AddAttribute(91, ScopeAttribute);
            builder.OpenElement(92, "tr");
            builder.AddAttribute(93, ScopeAttribute);
            builder.AddMarkupContent(94, "<td b-d7q7pnuwsb>Subtotal</td>\n                        ");
            builder.OpenElement(95, "td");
            builder.AddAttribute(96, ScopeAttribute);
            builder.AddContent(97, "$");
            // GetItemAmount supplies the number after the $, e.g. item4 gives $1500. It must stay
            // in step with the prices in the switch above.
            builder.AddContent(98, GetItemAmount(PurchaseItem));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(99, "\n                    ");
            builder.AddMarkupContent(100, "<tr b-d7q7pnuwsb><td b-d7q7pnuwsb>Tax</td>\n                        <td b-d7q7pnuwsb>$</td></tr>\n                    ");
            builder.AddMarkupContent(101, "<tr b-d7q7pnuwsb><td b-d7q7pnuwsb>Total</td>\n                        <td b-d7q7pnuwsb>$</td></tr>");
            builder.CloseElement();
            builder.AddMarkupContent(102, "\n\n                ");
            builder.OpenElement(103, "button");
            builder.AddAttribute(104, "id", "submit");
            // The EventCallback awaits SubmitPayment and re-renders once it completes, so any
            // popup it sets appears at that point.
            builder.AddAttribute(105, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SubmitPayment));
            builder.AddAttribute(106, ScopeAttribute);
            builder.AddMarkupContent(107, "<div class=\"spinner hidden\" id=\"spinner\" b-d7q7pnuwsb></div>\n                    ");
            builder.AddMarkupContent(108, "<span id=\"button-text\" b-d7q7pnuwsb>Pay now</span>");
            builder.CloseElement();
            builder.AddMarkupContent(109, "\n\n                <div id=\"payment-message\" class=\"hidden\" b-d7q7pnuwsb></div>");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Rendered after the page wrapper on every render. The close lambda only sets
            // HttpErrorHidden, and the EventCallback's re-render hides the popup.
            builder.OpenComponent<Shared.HttpError>(110);
            builder.AddAttribute(111, "ErrorHidden", HttpErrorHidden);
            builder.AddAttribute(112, "HttpResponseMessage", HttpErrorResult);
            builder.AddAttribute(113, "CloseCallback", EventCallback.Factory.Create<MouseEventArgs>(this, () => { HttpErrorHidden = true; }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Order matters: the payment intent is created before cards are listed, and SubmitPayment
        /// relies on PaymentIntent.Id from it. A failed create leaves an empty PaymentIntent and
        /// shows the error.
        /// </summary>
        protected override async Task OnInitializedAsync() {
            // Returning here leaves no cards and selectedNewCard false, so neither the card list
            // nor the new-card form renders.
            if (!await DataHandler.IsUserAuthenticated()) {
                return;
            }

            // The item goes in the path, and the POST has no body.
            var response = await Http.PostAsync($"api/Stripe/create-payment-intent/{PurchaseItem}", null);

            if (response.IsSuccessStatusCode) {
                var responseContent = await response.Content.ReadFromJsonAsync<PaymentIntentResponse>();

                // A success status with a null JSON body also falls back to an empty intent.
                PaymentIntent = responseContent ?? new PaymentIntentResponse();
            } else {
                ShowHttpError(response.StatusCode);
            }

            // A failed lookup shows its error and leaves no saved cards, so a new card can be used.
            var cardsResponse = await Http.GetAsync("api/Stripe/getPaymentMethods");
            List<CreditCard>? cards = null;
            if (cardsResponse.IsSuccessStatusCode) {
                cards = await cardsResponse.Content.ReadFromJsonAsync<List<CreditCard>>();
            } else {
                ShowHttpError(cardsResponse.StatusCode);
            }
            // A failed request or a null body both leave cards null, which becomes an empty list.
            _creditCards = cards ?? new List<CreditCard>();

            // Default choice: the first saved card, or new-card mode when there is none.
            if (_creditCards.Count > 0) {
                _selectedCard = _creditCards[0];
                selectedNewCard = false;
            } else {
                SetCardInfo();
            }
        }

        /// <summary>
        /// Handler for the new-card radio, and the fallback used when no saved cards remain.
        /// </summary>
        private void SetCardInfo() {
            _selectedCard = null;
            selectedNewCard = true;
        }

        private void SetSelectedCard(CreditCard card) {
            _selectedCard = card;
            selectedNewCard = false;
        }

        /// <summary>
        /// The event callback awaits it and re-renders when it finishes. The intent is updated
        /// first with the item and save flag, then confirmed. A failed update, or a request that
        /// cannot reach the server, shows its error.
        /// </summary>
        private async Task SubmitPayment() {
            try {
                // Example path: updatePayment/{intent id}/item1/False. The payment is confirmed
                // only if this update succeeds.
                var response = await Http.PostAsync($"api/Stripe/updatePayment/{PaymentIntent.Id}/{PurchaseItem}/{_saveCard}", null);

                if (response.IsSuccessStatusCode) {
                    // For a new card the card details are taken on the JavaScript side, which is
                    // given the user's email.
                    if (_selectedCard == null) {
                        await JSRuntime.InvokeVoidAsync("Stripe.SubmitPayment", DataHandler.User.Email);
                    } else {
                        // A saved card is confirmed through the API using both the intent id and
                        // the card's Id.
                        var confirmResponse = await Http.PostAsync($"api/Stripe/confirmPayment/{PaymentIntent.Id}/{_selectedCard.Id}", null);
                        _ = confirmResponse.IsSuccessStatusCode;
                    }

                    // Runs for both paths. GetPaymentStatus is async void and not awaited, so
                    // SubmitPayment returns before the JavaScript call ends and the catch below
                    // does not cover it.
                    GetPaymentStatus();
                } else {
                    ShowHttpError(response.StatusCode);
                }
            } catch (HttpRequestException e) {
                // Covers requests that fail without a response, whose StatusCode may be null. The
                // exception message becomes the popup's reason.
                ShowHttpError(e.StatusCode, e.Message);
            }
        }

        private async Task DeleteCard(CreditCard card) {
            try {
                // A non-success status changes nothing on the page and shows no popup.
                var response = await Http.PostAsync($"api/Stripe/deleteCard/{card.Id}", null);

                if (response.IsSuccessStatusCode) {
                    // Removed locally only after the server confirms.
                    _creditCards.Remove(card);
                    // Reference comparison; the lambda passes the same object that sits in the
                    // list.
                    if (_selectedCard == card) {
                        if (_creditCards.Count > 0) {
                            SetSelectedCard(_creditCards[0]);
                        } else {
                            SetCardInfo();
                        }
                    }
                    // Requests a render at once; the onclick EventCallback renders again after the
                    // task completes.
                    StateHasChanged();
                }
            } catch (HttpRequestException e) {
                ShowHttpError(e.StatusCode, e.Message);
            }
        }

        /// <summary>
        /// Shows a failed billing request in the error popup.
        /// </summary>
        private void ShowHttpError(HttpStatusCode? statusCode, string? reason = null) {
            // Replaces any earlier error, so only the latest failure is shown.
            HttpErrorResult = new Handlers.SharedConstants.SyncRequestResponse(false, statusCode, reason);
            HttpErrorHidden = false;
        }

        
        /// <summary>
        /// Hands the intent's client secret to the Stripe.GetPaymentStatus JavaScript function.
        /// </summary>
        private async void GetPaymentStatus() {
            await JSRuntime.InvokeVoidAsync("Stripe.GetPaymentStatus", PaymentIntent.ClientSecret);
        }


        /// <summary>
        /// Same prices as the product switch in BuildRenderTree, e.g. item3 gives 1000 for its
        /// monthly plan. Any other value, including an empty string, gives 0.
        /// </summary>
        private static int GetItemAmount(string item) {
            switch (item) {
                case "item1":
                    return 500;
                case "item2":
                    return 1000;
                case "item3":
                    return 1000;
                case "item4":
                    return 1500;
                default:
                    return 0;
            }
        }
    }
}
