/*
 * Renders the last step of a tour onboarding flow, which shares the tour built from the TourId
 * route segment. TourUri supplies one link string to the visible anchor, the click-to-copy handler
 * and an embedded PNG QR code offered for download, all regenerated on every render. The rest of
 * the page is fixed markup: a complete three-of-three progress tracker, promotional text and
 * buttons. OnClose and Back are the only navigation paths, leading to the app root and the visitor
 * onboarding content step. No data is loaded during initialization.
 */
using Culture_Models.Models;
using SolbeVan.Client.Handlers;
using static SolbeVan.Client.Handlers.SharedConstants;
using SolbeVan.Client.Localization;
using SolbeVan.Client.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using QRCoder;

namespace SolbeVan.Client.Pages
{
    /// <summary>
    /// Requires an authenticated user, and Blazor matches the route segment to the TourId parameter
    /// by name without regard to case.
    /// </summary>
    [Authorize]
    [Route("/share-tour/{tourId}")]
    public class ShareTour : ComponentBase
    {
        #region Properties  

        /// <summary>
        /// Recomputed on each access from TourId, so the shown link, the copied text and the QR
        /// code always agree, and an empty TourId yields the base tours path with nothing after it.
        /// </summary>
        private string TourUri => "https://www.culture-tours.example/tours/" + TourId;
        [Inject]
        private NavigationManager Navigation { get; set; }
        /// <summary>
        /// Used only by CopyUrl to put the tour link on the clipboard.
        /// </summary>
        [Inject] 
        ClipboardService Clipboard { get; set; }


        [Inject]
        private DataBaseHandler DataHandler { get; set; }

        /// <summary>
        /// Defaults to an empty string and is filled from the route segment.
        /// </summary>
        [Parameter] 
        public string TourId { get; set; } = string.Empty;
        #endregion

        #region Rendering

        /// <summary>
        /// All markup is rebuilt on each render. The tracker is fixed at 3 of 3 to present this
        /// page as the final onboarding step.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "mainView");
            builder.AddAttribute(2, "style", "z-index: 100; max-height: 100dvh");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "list-spacer viewPage");
            builder.AddAttribute(5, "style", "padding-top: 16px !important;");

            builder.OpenComponent<OnboardingHeader>(6);
            builder.AddAttribute(7, "Title", "Share Your Tour");
            builder.AddAttribute(8, "OnClose", EventCallback.Factory.Create(this, OnClose));
            builder.CloseComponent();

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "verticalGroup justify-content-start smallGap");
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "style", "max-width: 400px");
            builder.OpenComponent<ProgressionTracker>(13);
            builder.AddAttribute(14, "Complete", 3);
            builder.AddAttribute(15, "Total", 3);
            builder.AddAttribute(16, "Size", ProgressionTrackerSize.Small);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(17, "<p class=\"fullWidth\">\n                Get the word out about the incredible tour you just created!\n                Copy the link to share virtually and download QR codes to use on print materials.\n            </p>");
            builder.CloseElement();

            builder.AddMarkupContent(18, "<div class=\"divider\"></div>");

            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "horizontalCenter grow verticalGroup mediumGap");
            builder.AddAttribute(21, "style", "max-width: 900px");

            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "horizontalGroup mediumGap");
            builder.OpenElement(24, "span");
            builder.AddAttribute(25, "class", "copyLarge");
            // Clicking the surrounding span copies the link through CopyUrl.
            builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CopyUrl));
            builder.OpenElement(27, "a");
            builder.AddAttribute(28, "href", TourUri);
            // Stops the anchor's click from bubbling to the span, so following the link does not
            // also trigger a copy.
            builder.AddEventStopPropagationAttribute(29, "onclick", true);
            builder.AddAttribute(30, "class", "body2");
            builder.AddContent(31, TourUri);
            builder.CloseElement();
            builder.CloseElement();
            // The QR code of the link, downloaded as a PNG image.
            builder.OpenElement(32, "a");
            builder.AddAttribute(33, "class", "button large primary");
            // GetQRCode encodes TourUri at error correction level Q, which restores about a
            // quarter of damaged modules, with 10 pixels per module, and returns PNG bytes. These
            // go into a base64 data URI so the browser can save the image without a server
            // request, and they are regenerated on every render.
            builder.AddAttribute(34, "href", "data:image/png;base64," + Convert.ToBase64String(PngByteQRCodeHelper.GetQRCode(TourUri, QRCodeGenerator.ECCLevel.Q, 10)));
            // The download attribute makes the browser save the image as tour-qr-code.png instead
            // of opening it.
            builder.AddAttribute(51, "download", "tour-qr-code.png");
            builder.AddContent(35, GeneralLocalization.DownloadQRCode);
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(36, "<span class=\"body1-bold fullWidth text-center\">Get More Visitors With Premium</span>");
            builder.AddMarkupContent(37,
                "<div class=\"mediumGap horizontalGroupSpaceEvenly align-items-start\">" +
                "<div class=\"verticalGroup smallGap\"><div class=\"square\" style=\"width: 140px; height: 140px; background: var(--neutrals-6); border-radius: 50%\"></div>\n" +
                "                    <span class=\"body2 text-center\" style=\"max-width: 140px\">Embed tour maps on your website</span></div>\n" +
                "                <div class=\"verticalGroup smallGap\"><div class=\"square\" style=\"width: 140px; height: 140px; background: var(--neutrals-6); border-radius: 50%\"></div>\n" +
                "                    <span class=\"body2 text-center\" style=\"max-width: 140px\">Include Your Branding In App</span></div>\n" +
                "                <div class=\"verticalGroup smallGap\"><div class=\"square\" style=\"width: 140px; height: 140px; background: var(--neutrals-6); border-radius: 50%\"></div>\n" +
                "                    <span class=\"body2 text-center\" style=\"max-width: 140px\">Get Seasonal AR Content </span></div></div>");

            builder.OpenElement(38, "button");
            builder.AddAttribute(39, "class", "button primary large align-self-center");
            builder.AddContent(40, GeneralLocalization.Subscribe);
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(41, "<div class=\"divider\"></div>");

            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "class", "horizontalGroup smallGap fullWidth justify-content-end");
            builder.OpenElement(44, "button");
            builder.AddAttribute(45, "class", "button regular secondary");
            // Returns to the visitor onboarding content step.
            builder.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Back));
            builder.AddContent(47, GeneralLocalization.Back);
            builder.CloseElement();
            builder.OpenElement(48, "button");
            builder.AddAttribute(49, "class", "button regular primary");
            builder.AddContent(50, GeneralLocalization.Finish);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        #endregion

        #region Initializers

        /// <summary>
        /// Only delegates to the base implementation, so the page renders entirely from the route
        /// parameter.
        /// </summary>
        protected override Task OnInitializedAsync()
        { 
            return base.OnInitializedAsync();
        }
        #endregion


        /// <summary>
        /// Leaves the flow for the app root without a full page reload.
        /// </summary>
        private void OnClose()
        {
            Navigation.NavigateTo("/", forceLoad: false);
        }

        /// <summary>
        /// Awaits the clipboard write of the same TourUri string that the anchor displays.
        /// </summary>
        private async void CopyUrl()
        {
            await Clipboard.WriteTextAsync(TourUri);
        }

        /// <summary>
        /// Navigates to the relative visitor onboarding content path without forcing a reload.
        /// </summary>
        private void Back()
        {
            Navigation.NavigateTo("onboarding/visitors/content", false);
        }
    }
}
