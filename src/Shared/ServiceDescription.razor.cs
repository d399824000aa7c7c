/*
 * Builds the service showcase: a heading group followed by four ServiceDescriptionSection cards,
 * each given localized text, a click callback and a render fragment that draws its artwork.
 * BuildRenderTree calls AddSection once per card and passes each art method as a RenderFragment
 * delegate, so the section component runs it when it renders its ChildContent. Phone mockups go
 * through OpenPhoneSlot and AddIphoneFrame, which take a base sequence number and use fixed
 * offsets from it. Every element carries the ScopeId attribute, which is also written literally
 * into the raw markup strings.
 */
#pragma warning disable 1591 

using SolbeVan.Client.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace SolbeVan.Client.Shared
{
    public class ServiceDescription : ComponentBase
    {
        /// <summary>
        /// Added as a valueless attribute to each element built with builder calls; the raw markup
        /// strings repeat the same token literally, so changing it means editing those strings as
        /// well.
        /// </summary>
        private const string ScopeId = "b-m02m915r7h";

        /// <summary>
        /// Raw markup reused by two phone slots in RenderSoundsArt. It is inserted while the slot's
        /// absolutely positioned div is still open, so the badge's offsets are measured against
        /// that phone's box.
        /// </summary>
        private const string VolumeBadge = "<div style=\"position: absolute; right: -10%; bottom: -5%; width: 30%; box-shadow: 13px 13px 25px var(--box-shadow); border-radius: 50%; background: var(--primary-2); padding: 7%\" b-m02m915r7h><img src=\"/images/homepage/volume.svg\" style=\"width: 100%; height: 100%\" b-m02m915r7h></div>";

        [Inject]
        private NavigationManager Navigation { get; set; }

        [Inject]
        private IStringLocalizer<ServiceDescriptionResource> Loc { get; set; }

        /// <summary>
        /// Sequence numbers are hard-coded and must stay constant per call site for diffing. Each
        /// AddSection call uses seven of them, so the section at 14 occupies 14 to 20. The next
        /// values (32, 68, 100) stay above the ranges the art methods use.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "descLayout");
            builder.AddAttribute(2, ScopeId);

            builder.OpenElement(3, "hgroup");
            builder.AddAttribute(4, "class", "header1");
            builder.AddAttribute(5, ScopeId);
            builder.OpenElement(6, "h1");
            builder.AddAttribute(7, ScopeId);
            builder.AddContent(8, ServiceDescriptionResource.ServiceHeading);
            builder.CloseElement();
            builder.AddMarkupContent(9, "\n        ");
            builder.OpenElement(10, "p");
            builder.AddAttribute(11, ScopeId);
            builder.AddContent(12, ServiceDescriptionResource.ServiceSubheading);
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(13, "\n    ");
            // The handler is wrapped as an EventCallback with this component as receiver, so the
            // framework re-renders this component after the handler runs.
            AddSection(builder, 14,
                ServiceDescriptionResource.WebMapsHeading,
                ServiceDescriptionResource.WebMapsSubheading,
                ServiceDescriptionResource.WebMapsDescription,
                ServiceDescriptionResource.WebMapsButton,
                EventCallback.Factory.Create<MouseEventArgs>(this, StartBuildingFree),
                RenderWebMapsArt);

            builder.AddMarkupContent(32, "\n    ");
            AddSection(builder, 33,
                ServiceDescriptionResource.SoundsHeading,
                ServiceDescriptionResource.SoundsSubheading,
                ServiceDescriptionResource.SoundsDescription,
                ServiceDescriptionResource.SoundsButton,
                EventCallback.Factory.Create<MouseEventArgs>(this, GoToBoosters),
                RenderSoundsArt);

            builder.AddMarkupContent(68, "\n    ");
            AddSection(builder, 69,
                ServiceDescriptionResource.ActivitySubheading,
                ServiceDescriptionResource.ActivityHeading,
                ServiceDescriptionResource.ActivityDescription,
                ServiceDescriptionResource.ActivityButton,
                EventCallback.Factory.Create<MouseEventArgs>(this, GoToBoosters),
                RenderActivityArt);

            builder.AddMarkupContent(100, "\n    ");
            AddSection(builder, 101,
                ServiceDescriptionResource.ExperienceSubheading,
                ServiceDescriptionResource.ExperienceHeading,
                ServiceDescriptionResource.ExperienceDescription,
                ServiceDescriptionResource.ExperienceButton,
                EventCallback.Factory.Create<MouseEventArgs>(this, MeetOurTeam),
                RenderExperienceArt);

            builder.CloseElement();
        }

        /// <summary>
        /// Emits one section component with its six parameters set by name, using sequence through
        /// sequence+6. The names must match ServiceDescriptionSection's parameter properties, or
        /// rendering fails at runtime.
        /// </summary>
        private static void AddSection(RenderTreeBuilder builder, int sequence, string header, string subHeader, string description, string button, EventCallback<MouseEventArgs> buttonClicked, RenderFragment content)
        {
            builder.OpenComponent<ServiceDescriptionSection>(sequence);
            builder.AddAttribute(sequence + 1, "Header", header);
            builder.AddAttribute(sequence + 2, "SubHeader", subHeader);
            builder.AddAttribute(sequence + 3, "Description", description);
            builder.AddAttribute(sequence + 4, "Button", button);
            builder.AddAttribute(sequence + 5, "ButtonClicked", buttonClicked);
            builder.AddAttribute(sequence + 6, "ChildContent", content);
            builder.CloseComponent();
        }

        /// <summary>
        /// Renders a full-width IphoneFrame showing the given image, using sequence through
        /// sequence+2.
        /// </summary>
        private static void AddIphoneFrame(RenderTreeBuilder builder, int sequence, string imageSource)
        {
            builder.OpenComponent<IphoneFrame>(sequence);
            builder.AddAttribute(sequence + 1, "ImageSource", imageSource);
            builder.AddAttribute(sequence + 2, "Width", "100%");
            builder.CloseComponent();
        }

        /// <summary>
        /// Opens a positioned div and places a phone frame inside it, but leaves the div open so
        /// the caller can add extra children such as VolumeBadge before calling CloseElement. It
        /// uses sequence through sequence+5, so the caller's next free number is sequence+6: for
        /// example, 51 leads to 57.
        /// </summary>
        private static void OpenPhoneSlot(RenderTreeBuilder builder, int sequence, string style, string imageSource)
        {
            builder.OpenElement(sequence, "div");
            builder.AddAttribute(sequence + 1, "style", style);
            builder.AddAttribute(sequence + 2, ScopeId);
            AddIphoneFrame(builder, sequence + 3, imageSource);
        }

        /// <summary>
        /// Lays two framed photos and a phone over a box whose height follows a 1032:768 ratio. The
        /// photos are static markup, while the phone goes through AddIphoneFrame inside a wrapper
        /// opened here.
        /// </summary>
        private void RenderWebMapsArt(RenderTreeBuilder builder)
        {
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "style", "aspect-ratio: 1032/768; width: 100%; position: relative;");
            builder.AddAttribute(23, ScopeId);
            builder.AddMarkupContent(24, "<div style=\"position: absolute; bottom: 0; left: 0; width: 45%; aspect-ratio: 640/426\" class=\"image-container purple\" b-m02m915r7h><div class=\"image-border\" style=\"background: url('/images/homepage/forest-guide.webp') center; background-size: cover; width: 100%; height: 100%\" b-m02m915r7h></div></div>\n            ");
            builder.AddMarkupContent(25, "<div style=\"position: absolute; top: 8%; right: 0; width: 50%; aspect-ratio: 640/426\" class=\"image-container purple\" b-m02m915r7h><div class=\"image-border\" style=\"background: url('/images/homepage/ar-mural.webp') center; background-size: cover; width: 100%; height: 100%\" b-m02m915r7h></div></div>\n            ");
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "style", "position: absolute; left: 35%; height: 100%; width: 32%");
            builder.AddAttribute(28, ScopeId);
            AddIphoneFrame(builder, 29, "/images/homepage/map-preview.webp");
            // The first close ends the phone's wrapper and the second ends the outer box; dropping
            // either would leave the tree unbalanced.
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Three phone slots of growing width (18%, 24% and 32%) sit over a square bar graphic.
        /// Only the second and third also get VolumeBadge.
        /// </summary>
        private void RenderSoundsArt(RenderTreeBuilder builder)
        {
            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "style", "aspect-ratio: 1032/1032; width: 100%; position: relative;");
            builder.AddAttribute(42, ScopeId);
            builder.AddMarkupContent(43, "<img src=\"images/homepage/bars.svg\" style=\"aspect-ratio: 1; width: 100%; position: absolute; left: 0; bottom: 0\" b-m02m915r7h>\n            ");

            // This slot holds no badge, so it is closed straight away.
            OpenPhoneSlot(builder, 44, "position: absolute; left: 15%; bottom: 40%; width: 18%; aspect-ratio: 0.489563567362429;", "/images/homepage/augmented-reality-bank-street-engage-art 1.webp");
            builder.CloseElement();

            builder.AddMarkupContent(50, "\n            ");
            // The badge goes in before the close, so it stays inside this phone's div.
            OpenPhoneSlot(builder, 51, "position: absolute; left: 30%; bottom: 5%; width: 24%; aspect-ratio: 0.489563567362429;", "/images/homepage/augmented-reality-bank-street-engage-art 1-1.webp");
            builder.AddMarkupContent(57, "\n                ");
            builder.AddMarkupContent(58, VolumeBadge);
            builder.CloseElement();

            builder.AddMarkupContent(59, "\n            ");
            OpenPhoneSlot(builder, 60, "position: absolute; left: 50%;  top: 0; width: 32%; aspect-ratio: 0.489563567362429;", "/images/homepage/augmented-reality-bank-street-engage-art 1-2.webp");
            builder.AddMarkupContent(66, "\n                ");
            builder.AddMarkupContent(67, VolumeBadge);
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Arranges three phones of equal width around a blob graphic in a box 90% wide with a
        /// 780:692 ratio. Each slot is closed right after opening because none holds extra content.
        /// </summary>
        private void RenderActivityArt(RenderTreeBuilder builder)
        {
            builder.OpenElement(76, "div");
            builder.AddAttribute(77, "style", "aspect-ratio: 780/692; width: 90%; position: relative;");
            builder.AddAttribute(78, ScopeId);
            builder.AddMarkupContent(79, "<img src=\"images/homepage/blob.svg\" style=\"aspect-ratio: 1; width: 80%; position: absolute; left: 10%; top: 0\" b-m02m915r7h>\n            ");

            OpenPhoneSlot(builder, 80, "position: absolute; left: 0; top: 0; width: 28%; aspect-ratio: 0.489563567362429;", "/images/homepage/augmented-reality-bank-street-engage-art 1-6.webp");
            builder.CloseElement();

            builder.AddMarkupContent(86, "\n            ");
            OpenPhoneSlot(builder, 87, "position: absolute; right: 0; top: 15%; width: 28%; aspect-ratio: 0.489563567362429;", "/images/homepage/augmented-reality-bank-street-engage-art 1-4.webp");
            builder.CloseElement();

            builder.AddMarkupContent(93, "\n            ");
            OpenPhoneSlot(builder, 94, "position: absolute; left: 35%;  bottom: 0; width: 28%; aspect-ratio: 0.489563567362429;", "/images/homepage/augmented-reality-bank-street-engage-art 1-5.webp");
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Emitted as one static markup block, so only sequence 108 is needed. Both images are
        /// backgrounds of bordered containers.
        /// </summary>
        private void RenderExperienceArt(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(108, "<div style=\"aspect-ratio: 1032/768; width: 100%; position: relative;\" b-m02m915r7h><div style=\"position: absolute; bottom: 15%; left: 0; width: 50%; aspect-ratio: 1689/1280\" class=\"image-container orange\" b-m02m915r7h><div class=\"image-border\" style=\"background: url('/images/homepage/ar-1.webp') center; background-size: cover; width: 100%; height: 100%\" b-m02m915r7h></div></div>\n            <div style=\"position: absolute; right: 0; height: 100%; aspect-ratio: 884/1280\" class=\"image-container purple\" b-m02m915r7h><div class=\"image-border\" style=\"background: url('/images/homepage/ar-2.webp') center; background-size: cover; width: 100%; height: 100%\" b-m02m915r7h></div></div></div>");
        }

        private void GoToBoosters(Microsoft.AspNetCore.Components.Web.MouseEventArgs e)
        {
        }
        /// <summary>
        /// Both flags are false, so this is client-side navigation without a forced reload, and it
        /// adds a new history entry instead of replacing the current one.
        /// </summary>
        private void StartBuildingFree(Microsoft.AspNetCore.Components.Web.MouseEventArgs e)
        {
            Navigation.NavigateTo($"WalkingTours", false, false);
        }
        private void MeetOurTeam(Microsoft.AspNetCore.Components.Web.MouseEventArgs e)
        {
            // The absolute URI points outside the app, so this call takes the browser away from
            // the app.
            Navigation.NavigateTo($"https://app.apollo.io/#/meet/sales_team_example/30-min", false, false);
        }
    }
}
#pragma warning restore 1591
