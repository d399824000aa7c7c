/*
 * Shows a payment status heading over an empty paymentStatus container and, on initialization,
 * calls the JavaScript function Stripe.CheckPaymentStatus through JS interop; this component's own
 * code never writes into that container.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Microsoft.Extensions.Localization;
using SolbeVan.Client.Localization;
using System.Threading.Tasks;

namespace SolbeVan.Client.Pages
{
    [Route("/PaymentStatus")]
    public class PaymentStatus : ComponentBase
    {
        [Inject] private IJSRuntime JSRuntime { get; set; }
        
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.AddMarkupContent(0, "<div class=\"list-spacer\"><h3>Payment Status</h3>\n    <div id=\"paymentStatus\"></div></div>");
        }

        protected override async Task OnInitializedAsync()
        {
            // Awaited, so an error thrown on the JavaScript side surfaces as an exception from
            // initialization.
            await JSRuntime.InvokeVoidAsync("Stripe.CheckPaymentStatus");
        }
    }
}
