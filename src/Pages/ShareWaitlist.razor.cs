/*
 * Renders the last step of a resident onboarding flow, which shares a waitlist link for an
 * activity and team. Two routes reach the page, one with and one without a leading CityId segment,
 * and WaitlistUri picks the matching link form from whichever parameters are bound. The link is
 * shown as an anchor inside a span that copies it to the clipboard when clicked. The rest is fixed
 * markup: a complete progress tracker, promotional text and buttons. Back returns to the resident
 * content step, while Finish and OnClose both go to the app root.
 */
using SolbeVan.Client.Handlers;
using static SolbeVan.Client.Handlers.SharedConstants;
using SolbeVan.Client.Localization;
using SolbeVan.Client.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace SolbeVan.Client.Pages
{
    /// <summary>
    /// Blazor binds each segment by name. When the two-segment route matches, CityId is never
    /// supplied and keeps its empty default, which selects the short link form.
    /// </summary>
    [Authorize]
    [Route("/waitlist/{CityId}/{ActivityId}/{TeamId}")]
    [Route("/waitlist/{ActivityId}/{TeamId}")]
    public class ShareWaitlist : ComponentBase
    {
        #region Properties  

        /// <summary>
        /// Uses IsNullOrEmpty, so a null or an empty CityId both give the short form. For example,
        /// ActivityId "a1" with TeamId "t9" gives a link ending "waitlist/a1/t9", and adding CityId
        /// "c3" gives one ending "waitlist/c3/a1/t9".
        /// </summary>
        private string WaitlistUri => $"https://www.culture-tours.example/waitlist/{(string.IsNullOrEmpty(CityId) ?  ActivityId+ "/" + TeamId : CityId + "/" + ActivityId + "/" + TeamId)}";

        [Inject]
        private NavigationManager Navigation { get; set; }
        /// <summary>
        /// Used only by CopyUrl to write the waitlist link.
        /// </summary>
        [Inject]
        ClipboardService Clipboard { get; set; }


        [Inject]
        private DataBaseHandler DataHandler { get; set; }

        /// <summary>
        /// The empty default is what the two-segment route relies on to produce the link without a
        /// city.
        /// </summary>
        [Parameter]
        public string CityId { get; set; } = string.Empty;
        [Parameter]
        public string ActivityId { get; set; } = string.Empty;
        [Parameter]
        public string TeamId { get; set; } = string.Empty;
        #endregion

        #region Rendering

        /// <summary>
        /// Rebuilt from the bound parameters on every render, with the tracker fixed at 3 of 3 to
        /// mark the final step and no QR code on this page.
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
            builder.AddAttribute(7, "Title", "Share Your Waitlist");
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
            builder.AddMarkupContent(17, "<p class=\"fullWidth\">\n                Use the link below to get people in your community to join the waitlist for this activity.\n                When the audience is large enough in your city, we’ll automatically send them an invite and start running the gatherings.\n            </p>");
            builder.CloseElement();

            builder.AddMarkupContent(18, "<div class=\"divider\"></div>");

            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "horizontalCenter grow verticalGroup mediumGap");
            builder.AddAttribute(21, "style", "max-width: 900px");

            builder.OpenElement(22, "span");
            builder.AddAttribute(23, "class", "copyLarge horizontalCenter");
            // Clicking anywhere on the span copies the link through CopyUrl.
            builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CopyUrl));
            builder.OpenElement(25, "a");
            builder.AddAttribute(26, "href", WaitlistUri);
            // Stops the anchor's click from bubbling to the span, so following the link does not
            // also copy it.
            builder.AddEventStopPropagationAttribute(27, "onclick", true);
            builder.AddAttribute(28, "class", "body2");
            builder.AddContent(29, WaitlistUri);
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(30, "<span class=\"body1-bold fullWidth text-center\">Build A Stronger Community With Premium</span>");
            builder.AddMarkupContent(31,
                "<div class=\"horizontalGroup smallGap justify-content-around\">" +
                "<div class=\"verticalGroup\"><div class=\"square\" style=\"width: 140px; height: 140px\"></div>\n" +
                "                    <span class=\"body2\">Create Custom Gatherings</span></div>\n" +
                "                <div class=\"verticalGroup\"><div class=\"square\" style=\"width: 140px; height: 140px\"></div>\n" +
                "                    <span class=\"body2\">Include Your Branding In App</span></div>\n" +
                "                <div class=\"verticalGroup\"><div class=\"square\" style=\"width: 140px; height: 140px\"></div>\n" +
                "                    <span class=\"body2\">Run Retargeted Ads to Attendees</span></div></div>");

            builder.OpenElement(32, "button");
            builder.AddAttribute(33, "class", "button primary x-large align-self-center");
            builder.AddContent(34, GeneralLocalization.Subscribe);
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(35, "<div class=\"divider\"></div>");

            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "class", "horizontalGroup smallGap fullWidth justify-content-end");
            builder.OpenElement(38, "button");
            builder.AddAttribute(39, "class", "button regular secondary");
            // Returns to the resident onboarding content step.
            builder.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Back));
            builder.AddContent(41, GeneralLocalization.Back);
            builder.CloseElement();
            builder.OpenElement(42, "button");
            builder.AddAttribute(43, "class", "button regular primary");
            // Finish ends the flow by going to the app root.
            builder.AddAttribute(44, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Finish));
            builder.AddContent(45, GeneralLocalization.Finish);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        #endregion

        #region Initializers

        /// <summary>
        /// Only delegates to the base implementation, so the page needs nothing beyond its route
        /// parameters.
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
        /// Awaits the clipboard write of the same WaitlistUri the anchor displays.
        /// </summary>
        private async void CopyUrl()
        {
            await Clipboard.WriteTextAsync(WaitlistUri);
        }

        /// <summary>
        /// Navigates to the relative resident onboarding content path without forcing a reload.
        /// </summary>
        private void Back()
        {
            Navigation.NavigateTo("onboarding/residents/content", false);
        }
        /// <summary>
        /// Uses the default forceLoad of false, the same as OnClose, so both reach the root without
        /// reloading.
        /// </summary>
        private void Finish()
        {
            Navigation.NavigateTo("/");
        }
    }
}
