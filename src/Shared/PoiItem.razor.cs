/*
 * Renders a card for one map location with its display name, address and coordinates, followed by
 * whatever ChildContent supplies. IsClickable chooses between two layouts: a clickable card that
 * raises Clicked, or a static card that shows a prompt to pick a location when Result is null.
 * Both layouts use BuildResultDetails for the location text.
 */
using Culture_Models.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace SolbeVan.Client.Shared
{
    public class PoiItem : LayoutComponentBase
    {
        /// <summary>
        /// ItemLocation Result to display data from
        /// </summary>
        [Parameter]
        public ItemLocation Result { get; set; }
        /// <summary>
        /// Callback for when the element's button is clicked
        /// </summary>
        [Parameter]
        public EventCallback Clicked { get; set; }
        /// <summary>
        /// Overridable element to replace the button
        /// </summary>
        [Parameter]
        public RenderFragment ChildContent { get; set; }
        /// <summary>
        /// Defaults to true, so the clickable layout is used unless a parent sets this to false.
        /// </summary>
        [Parameter]
        public bool IsClickable { get; set; } = true;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The two branches use separate sequence ranges, 0 to 18 and 19 to 37, so frames from
            // one layout are never matched with frames from the other.
            if (IsClickable)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "card verticalGroup smallGap mediumPadding smallGap link-override");
                builder.AddAttribute(2, "style", "background: var(--neutrals-7); max-height: fit-content;");
                // The whole card is the click target, with the Clicked parameter wrapped as its
                // mouse callback.
                builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Clicked));
                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", "verticalGroup tinyGap grow");
                // With no Result, the clickable card leaves this inner div empty and shows no
                // prompt.
                if (Result != null)
                {
                    // The details take sequence numbers 6 to 16, ending just before the separator
                    // at 17.
                    BuildResultDetails(builder, 6);
                }
                builder.CloseElement();
                builder.AddMarkupContent(17, "\n        ");
                builder.AddContent(18, ChildContent);
                builder.CloseElement();
                return;
            }
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "card verticalGroup smallGap mediumPadding smallGap");
            builder.AddAttribute(21, "style", "background: var(--neutrals-7); max-height: fit-content; margin: unset");
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "verticalGroup tinyGap grow");
            if (Result != null)
            {
                // The details take sequence numbers 24 to 34, ending just before the placeholder
                // at 35.
                BuildResultDetails(builder, 24);
            }
            else
            {
                builder.AddMarkupContent(35, "<div class=\"verticalGroup smallGap grow justify-content-center align-items-center engageGrey\"><span class=\"ti ti-map-2\" style=\"font-size: 48px\"></span>\n                    <span class=\"body2 text-center\">Click a location on the map to select it or use the search bar on the right.</span></div>");
            }
            builder.CloseElement();
            builder.AddMarkupContent(36, "\n        ");
            builder.AddContent(37, ChildContent);
            builder.CloseElement();
        }

        /// <summary>
        /// Needs a non-null Result, which both callers check first. It uses sequence numbers from
        /// the given value up to 10 above it.
        /// </summary>
        private void BuildResultDetails(RenderTreeBuilder builder, int sequence)
        {
            // The name line is left out when the display name is null or empty, while the address
            // line is always added.
            if (!string.IsNullOrEmpty(Result.LocationDisplayName))
            {
                builder.OpenElement(sequence, "span");
                builder.AddAttribute(sequence + 1, "class", "body1");
                builder.AddContent(sequence + 2, Result.LocationDisplayName);
                builder.CloseElement();
            }
            builder.OpenElement(sequence + 3, "span");
            builder.AddAttribute(sequence + 4, "class", "body-2");
            builder.AddContent(sequence + 5, Result.Address);
            builder.CloseElement();
            // Coordinates are printed as latitude, then longitude, and only when GpsData is
            // present.
            if (Result.GpsData != null)
            {
                builder.OpenElement(sequence + 6, "span");
                builder.AddAttribute(sequence + 7, "class", "hairline2-small engageGrey");
                builder.AddContent(sequence + 8, Result.GpsData.Latitude);
                builder.AddContent(sequence + 9, ", ");
                builder.AddContent(sequence + 10, Result.GpsData.Longitude);
                builder.CloseElement();
            }
        }
    }
}
