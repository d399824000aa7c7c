/*
 * Shows a fixed page of three subscription tiers, each linking to the checkout page with item1,
 * item2 or item3 as its route value. All content is one markup string, so nothing on the page
 * depends on state. OnInitializedAsync only awaits the data handler's authentication check.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace SolbeVan.Client.Pages {
    [Authorize]
    [Route("/products")]
    public class ProductsPage : ComponentBase {
        [Inject]
        private Handlers.DataBaseHandler DataHandler { get; set; } = default!;

        protected override void BuildRenderTree(RenderTreeBuilder builder) {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder => {
                titleBuilder.AddContent(2, "Purchase Product");
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\n\n");
            // The last segment of each link becomes Checkout's PurchaseItem. The names, credits
            // and prices here are literals separate from Checkout's own switch and GetItemAmount,
            // so any change must be made in both places.
            builder.AddMarkupContent(4, "<div class=\"list-spacer\" b-1v7kad5u77><div class=\"d-flex\" b-1v7kad5u77><div class=\"productCard m-3\" b-1v7kad5u77><div b-1v7kad5u77><h4 b-1v7kad5u77>Tier 1</h4>\n                <p b-1v7kad5u77>Monthly Subscription 1500 credits per Month</p>\n                <h5 b-1v7kad5u77>$500</h5>\n                <div class=\"d-flex justify-content-center align-items-center\" b-1v7kad5u77><a href=\"/checkout/item1\" b-1v7kad5u77><div class=\"button regular secondary\" b-1v7kad5u77>Checkout</div></a></div></div></div>\n        <div class=\"productCard m-3\" b-1v7kad5u77><div b-1v7kad5u77><h4 b-1v7kad5u77>Tier 2</h4>\n                <p b-1v7kad5u77>Monthly Subscription 6000 credits per Month</p>\n                <h5 b-1v7kad5u77>$1000</h5>\n                <div class=\"d-flex justify-content-center align-items-center\" b-1v7kad5u77><a href=\"/checkout/item2\" b-1v7kad5u77><div class=\"button regular secondary\" b-1v7kad5u77>Checkout</div></a></div></div></div>\n        <div class=\"productCard m-3\" b-1v7kad5u77><div b-1v7kad5u77><h4 b-1v7kad5u77>Tier 3</h4>\n                <p b-1v7kad5u77>Monthly Subscription 15000 credits per Month</p>\n                <h5 b-1v7kad5u77>$1000/Month</h5>\n                <div class=\"d-flex justify-content-center align-items-center\" b-1v7kad5u77><a href=\"/checkout/item3\" b-1v7kad5u77><div class=\"button regular secondary\" b-1v7kad5u77>Checkout</div></a></div></div></div></div></div>");
        }

        protected override async Task OnInitializedAsync() {
            // The boolean result is discarded; the call is awaited only for what it does inside
            // the data handler.
            await DataHandler.IsUserAuthenticated();
        }
    }
}
