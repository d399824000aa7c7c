/*
 * Renders one row of a tour's point list as a clickable card with a thumbnail and a localized
 * name, picking the layout source by the point's MapPointType. Custom points carry their own image
 * and name. Experience and Sound points are looked up by Id in the lists held by the injected
 * DataBaseHandler. The parent supplies the point's position and the list length. In editing mode
 * the card shows a 1-based number badge and up/down arrows, and every click is reported back
 * through the EventCallback parameters so the parent does the reordering and editing.
 */
using System;
using Culture_Models.Models;
using SolbeVan.Client.Handlers;
using SolbeVan.Client.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace SolbeVan.Client.Shared
{
    /// <summary>
    /// Builds its render tree by hand. Each of the three point kinds builds the same layout, and
    /// each uses its own block of sequence numbers.
    /// </summary>
    public class TourMapContentCard : ComponentBase
    {
        /// <summary>
        /// Switches the card between plain display and the version with the position badge and
        /// reorder arrows.
        /// </summary>
        [Parameter]
        public bool Editing { get; set; }

        /// <summary>
        /// Zero-based position of this point in the parent's list. It is shown as PointIndex + 1
        /// and compared with 0 and TotalPointCount - 1 to decide which arrows appear.
        /// </summary>
        [Parameter]
        public int PointIndex { get; set; }

        /// <summary>
        /// Length of the parent's list, used only to detect the last item. With a count of 1 and
        /// index 0, neither arrow is drawn.
        /// </summary>
        [Parameter]
        public int TotalPointCount { get; set; }

        /// <summary>
        /// Point to render; when it is null the component renders nothing. For Experience and Sound
        /// points, only its Id and type are read here.
        /// </summary>
        [Parameter]
        public MapPoint Point { get; set; }

        /// <summary>
        /// Passed to the name lookup of whichever item is shown, so the card text follows this
        /// language.
        /// </summary>
        [Parameter]
        public Language Language { get; set; }

        /// <summary>
        /// Raised by the down arrow, which is drawn only when the point is not the last one.
        /// </summary>
        [Parameter]
        public EventCallback MoveItemDown { get; set; }

        /// <summary>
        /// Raised by the up arrow, which is drawn only when PointIndex is not 0.
        /// </summary>
        [Parameter]
        public EventCallback MoveItemUp { get; set; }

        [Parameter]
        public EventCallback DeletePoint { get; set; }

        /// <summary>
        /// Raised by a click anywhere on the card except the arrows, because the arrows stop the
        /// click from propagating.
        /// </summary>
        [Parameter]
        public EventCallback EditPoint { get; set; }

        [Inject]
        private IStringLocalizer<GeneralLocalization> Loc { get; set; }

        /// <summary>
        /// Source of the full Experience and Sound lists that are searched by Id on every render.
        /// </summary>
        [Inject]
        private DataBaseHandler DataHandler { get; set; }

        /// <summary>
        /// Blazor's diff uses sequence numbers to match frames between renders, so each number must
        /// stay unique and tied to one source position. The branches use 0–29 for Custom, 30–59 for
        /// Experience and 60–89 for Sound.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
        {
            if (Point is not null)
            {
                // Any type outside the three cases below throws during rendering.
                switch (Point.MapPointType)
                {
                    // Custom points supply their own image and name, so no lookup is needed.
                    case MapPointType.Custom:
                        builder.OpenElement(0, "div");
                        builder.AddAttribute(1, "class", "horizontalCardViewLayout");
                        // The factory wraps the parameterless EditPoint callback as a
                        // MouseEventArgs handler so it can be bound to the card's onclick.
                        builder.AddAttribute(2, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, this.EditPoint));
                        builder.AddAttribute(3, "style", "height: 82px");
                        builder.OpenComponent<SolbeVan.Client.Shared.ImageDisplayDiv>(4);
                        builder.AddAttribute(5, "Type", ImageUrls.ImageType.Crop);
                        // Custom passes a single URL through the ImageUrl parameter, whereas the
                        // lookup branches pass an ImageUrls collection.
                        builder.AddAttribute(6, "ImageUrl", Point.ImageUrl);
                        builder.AddAttribute(7, "Style", "width:46px; min-width:46px");
                        builder.CloseComponent();
                        builder.AddMarkupContent(8, "\n                ");
                        builder.OpenElement(9, "div");
                        builder.AddAttribute(10, "class", "horizontalGroupSpaceBetween grow mediumPadding");
                        builder.OpenElement(11, "span");
                        builder.AddAttribute(12, "class", "body2-bold singleLineWithEllipsis");
                        builder.AddContent(13, Point.NameLoc.Get(Language));
                        builder.CloseElement();
                        // Editing adds a group holding the number badge and two arrow slots.
                        if (Editing)
                        {
                            builder.OpenElement(14, "div");
                            builder.AddAttribute(15, "class", "horizontalGroup smallGap");
                            builder.OpenElement(16, "div");
                            builder.AddAttribute(17, "class", "number-backing");
                            builder.OpenElement(18, "p");
                            // The badge is 1-based: PointIndex 0 shows 1 and PointIndex 4 shows 5.
                            builder.AddContent(19, PointIndex + 1);
                            builder.CloseElement();
                            builder.CloseElement();
                            // Example with TotalPointCount 3: index 0 gets a blank slot and a down
                            // arrow, index 1 gets both arrows, and index 2 gets an up arrow and a
                            // blank slot.
                            if (PointIndex != 0)
                            {
                                builder.OpenElement(20, "div");
                                builder.AddAttribute(21, "class", "ti ti-button-small ti-chevron-up neutrals-4");
                                builder.AddAttribute(22, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, this.MoveItemUp));
                                // Stopping propagation keeps an arrow click from also reaching the
                                // card's onclick and raising EditPoint.
                                builder.AddEventStopPropagationAttribute(23, "onclick", true);
                                builder.CloseElement();
                            }
                            else
                            {
                                // An empty div of button size keeps the badge and down arrow
                                // aligned with the other rows when there is no up arrow.
                                builder.AddMarkupContent(24, "<div class=\"ti-button-small\"></div>");
                            }
                            // True for every index except the last. A TotalPointCount of 0 also
                            // makes it false for index 0.
                            if (PointIndex < TotalPointCount - 1)
                            {
                                builder.OpenElement(25, "div");
                                builder.AddAttribute(26, "class", "ti ti-button-small ti-chevron-down neutrals-4");
                                builder.AddAttribute(27, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, this.MoveItemDown));
                                builder.AddEventStopPropagationAttribute(28, "onclick", true);
                                builder.CloseElement();
                            }
                            else
                            {
                                builder.AddMarkupContent(29, "<div class=\"ti-button-small\"></div>");
                            }
                            // Closes the editing group. Every Open call needs a matching Close, or
                            // the following elements nest inside the wrong parent.
                            builder.CloseElement();
                        }
                        // Closes the text group and then the outer card container.
                        builder.CloseElement();
                        builder.CloseElement();
                        break;

                    // The experience is found by matching Id against DataHandler.AllExperiences,
                    // and its own name and images replace the Point's.
                    case MapPointType.Experience:
                        Experience experience = DataHandler.AllExperiences.Find(e => e.Id == Point.Id);
                        // If no experience has this Id, nothing is rendered for this point and no
                        // error is raised.
                        if (experience is not null)
                        {
                            // Same layout and editing controls as the Custom branch, with sequence
                            // numbers offset by 30.
                            builder.OpenElement(30, "div");
                            builder.AddAttribute(31, "class", "horizontalCardViewLayout");
                            builder.AddAttribute(32, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, this.EditPoint));
                            builder.AddAttribute(33, "style", "height: 82px");
                            builder.OpenComponent<SolbeVan.Client.Shared.ImageDisplayDiv>(34);
                            builder.AddAttribute(35, "Type", ImageUrls.ImageType.Crop);
                            builder.AddAttribute(36, "ImageUrls", experience.ImageUrls);
                            builder.AddAttribute(37, "Style", "width:46px; min-width:46px");
                            builder.CloseComponent();
                            builder.AddMarkupContent(38, "\n                    ");
                            builder.OpenElement(39, "div");
                            builder.AddAttribute(40, "class", "horizontalGroupSpaceBetween grow mediumPadding");
                            builder.OpenElement(41, "span");
                            builder.AddAttribute(42, "class", "body2-bold singleLineWithEllipsis");
                            // The name comes from the looked-up experience, localized with the
                            // Language parameter.
                            builder.AddContent(43, experience.NameLoc.Get(Language));
                            builder.CloseElement();
                            if (Editing)
                            {
                                builder.OpenElement(44, "div");
                                builder.AddAttribute(45, "class", "horizontalGroup smallGap");
                                builder.OpenElement(46, "div");
                                builder.AddAttribute(47, "class", "number-backing");
                                builder.OpenElement(48, "p");
                                builder.AddContent(49, PointIndex + 1);
                                builder.CloseElement();
                                builder.CloseElement();
                                if (PointIndex != 0)
                                {
                                    builder.OpenElement(50, "div");
                                    builder.AddAttribute(51, "class", "ti ti-button-small ti-chevron-up neutrals-4");
                                    builder.AddAttribute(52, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, this.MoveItemUp));
                                    builder.AddEventStopPropagationAttribute(53, "onclick", true);
                                    builder.CloseElement();
                                }
                                else
                                {
                                    builder.AddMarkupContent(54, "<div class=\"ti-button-small\"></div>");
                                }
                                if (PointIndex < TotalPointCount - 1)
                                {
                                    builder.OpenElement(55, "div");
                                    builder.AddAttribute(56, "class", "ti ti-button-small ti-chevron-down neutrals-4");
                                    builder.AddAttribute(57, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, this.MoveItemDown));
                                    builder.AddEventStopPropagationAttribute(58, "onclick", true);
                                    builder.CloseElement();
                                }
                                else
                                {
                                    builder.AddMarkupContent(59, "<div class=\"ti-button-small\"></div>");
                                }
                                builder.CloseElement();
                            }
                            builder.CloseElement();
                            builder.CloseElement();
                        }

                        break;

                    case MapPointType.Sound:
                        // The sound is found by matching Id against DataHandler.AllSounds.
                        Sound sound = DataHandler.AllSounds.Find(s => s.Id == Point.Id);
                        // If no sound has this Id, nothing is rendered for this point.
                        if (sound is not null)
                        {
                            // Same layout and controls as the other branches, with sequence
                            // numbers offset by 60.
                            builder.OpenElement(60, "div");
                            builder.AddAttribute(61, "class", "horizontalCardViewLayout");
                            builder.AddAttribute(62, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, this.EditPoint));
                            builder.AddAttribute(63, "style", "height: 82px");
                            builder.OpenComponent<SolbeVan.Client.Shared.ImageDisplayDiv>(64);
                            builder.AddAttribute(65, "Type", ImageUrls.ImageType.Crop);
                            builder.AddAttribute(66, "ImageUrls", sound.ImageUrls);
                            builder.AddAttribute(67, "Style", "width:46px; min-width:46px");
                            builder.CloseComponent();
                            builder.AddMarkupContent(68, "\n                    ");
                            builder.OpenElement(69, "div");
                            builder.AddAttribute(70, "class", "horizontalGroupSpaceBetween grow mediumPadding");
                            builder.OpenElement(71, "span");
                            builder.AddAttribute(72, "class", "body2-bold singleLineWithEllipsis");
                            builder.AddContent(73, sound.NameLoc.Get(Language));
                            builder.CloseElement();
                            if (Editing)
                            {
                                builder.OpenElement(74, "div");
                                builder.AddAttribute(75, "class", "horizontalGroup smallGap");
                                builder.OpenElement(76, "div");
                                builder.AddAttribute(77, "class", "number-backing");
                                builder.OpenElement(78, "p");
                                builder.AddContent(79, PointIndex + 1);
                                builder.CloseElement();
                                builder.CloseElement();
                                if (PointIndex != 0)
                                {
                                    builder.OpenElement(80, "div");
                                    builder.AddAttribute(81, "class", "ti ti-button-small ti-chevron-up neutrals-4");
                                    builder.AddAttribute(82, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, this.MoveItemUp));
                                    builder.AddEventStopPropagationAttribute(83, "onclick", true);
                                    builder.CloseElement();
                                }
                                else
                                {
                                    builder.AddMarkupContent(84, "<div class=\"ti-button-small\"></div>");
                                }
                                if (PointIndex < TotalPointCount - 1)
                                {
                                    builder.OpenElement(85, "div");
                                    builder.AddAttribute(86, "class", "ti ti-button-small ti-chevron-down neutrals-4");
                                    builder.AddAttribute(87, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, this.MoveItemDown));
                                    builder.AddEventStopPropagationAttribute(88, "onclick", true);
                                    builder.CloseElement();
                                }
                                else
                                {
                                    builder.AddMarkupContent(89, "<div class=\"ti-button-small\"></div>");
                                }
                                builder.CloseElement();
                            }
                            builder.CloseElement();
                            builder.CloseElement();
                        }

                        break;

                    default:
                        // A MapPointType value other than Custom, Experience or Sound stops
                        // rendering with this exception.
                        throw new ArgumentOutOfRangeException();
                }
            }
        }
    }
}
