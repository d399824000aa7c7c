/*
 * Full-screen onboarding page, restricted by Authorize, that stacks an OnboardingHeader above the
 * OnboardingLanding content. Closing the header sends the user back to the site root.
 */
using Microsoft.AspNetCore.Authorization;
using SolbeVan.Client.Handlers;
using SolbeVan.Client.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using SolbeVan.Client.Localization;

namespace SolbeVan.Client.Pages
{
    [Authorize]
    [Route("/onboarding")]
    public class OnboardingLandingPage: ComponentBase
    {
        [Inject]
        private NavigationManager Navigation { get; set; }
        [Inject]
        private DataBaseHandler DataHandler { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "mainView");
            // A z-index of 100 and a 100dvh max height let the view sit above other page content
            // and fit the dynamic viewport height.
            builder.AddAttribute(2, "style", "z-index: 100; max-height: 100dvh");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "list-spacer viewPage");
            builder.AddAttribute(5, "style", "padding-top: 16px !important;");
            builder.OpenComponent<OnboardingHeader>(6);
            builder.AddAttribute(7, "Title", GeneralLocalization.OnboardingHeader);
            // Passing this as the receiver makes the component re-render after OnClose runs.
            builder.AddAttribute(8, "OnClose", EventCallback.Factory.Create(this, OnClose));
            builder.CloseComponent();
            builder.AddMarkupContent(9, "\n        ");
            builder.OpenComponent<OnboardingLanding>(10);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }

        private void OnClose()
        {
            // Passing false for forceLoad keeps this a client-side route change, not a full page
            // reload.
            Navigation.NavigateTo("/", false);
        }
    }
}
