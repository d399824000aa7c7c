/*
 * Renders a modal form for creating or editing a GatheringEvent, drawn as an overlay whose outer
 * div is hidden while Hidden is true. The start time, end time and featured switch are bound
 * two-way straight into the Event instance the parent passed in, so the parent sees each edit
 * without any callback. IsEdit picks the heading, adds the deep-link row and the delete button,
 * and swaps the primary button from add to update. The popup saves and closes nothing itself:
 * every button forwards its click to one of the parent's four callbacks, which then read the
 * edited Event.
 */
using Culture_Models.Models;
using SolbeVan.Client.Handlers;
using SolbeVan.Client.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Globalization;

namespace SolbeVan.Client.Shared
{
    public class EventPopup : ComponentBase
    {
        /// <summary>
        /// Added as a bare attribute to each element this popup emits, including the slider markup,
        /// so style rules scoped to this attribute match them.
        /// </summary>
        private const string Scope = "b-s5m8r22vhx";
        /// <summary>
        /// Both formatting and parsing of the datetime-local inputs use this pattern with the
        /// invariant culture, so the text matches what the browser control reads and sends back
        /// whatever the user's culture. For example, half past two in the afternoon is written with
        /// HH as 14.
        /// </summary>
        private const string DateFormat = "yyyy-MM-ddTHH:mm:ss";

        [Parameter]
        public bool IsEdit { get; set; }

        [Parameter]
        public EventCallback<MouseEventArgs> CloseCallback { get; set; }

        [Parameter]
        public EventCallback<MouseEventArgs> AddEventCallback { get; set; }

        [Parameter]
        public EventCallback<MouseEventArgs> UpdateEventCallback { get; set; }

        [Parameter]
        public EventCallback<MouseEventArgs> DeleteEventCallback { get; set; }

        [Parameter]
        public GatheringEvent Event { get; set; } = new GatheringEvent();

        /// <summary>
        /// Defaults to true, so the popup starts out hidden until the parent sets this to false.
        /// </summary>
        [Parameter]
        public bool Hidden { get; set; } = true;

        /// <summary>
        /// Copies the event's deep link to the clipboard through the injected ClipboardService; it
        /// is wired to the click handler of the span around the link.
        /// </summary>
        private async void CopyUrl()
        {
            await Clipboard.WriteTextAsync(Event.DeepLink);
        }
        
        [Inject]
        private ClipboardService Clipboard { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            // Blazor leaves out a boolean attribute whose value is false, so the hidden attribute
            // is present only while Hidden is true.
            builder.AddAttribute(1, "hidden", Hidden);
            builder.AddAttribute(2, Scope);
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "overlay");
            builder.AddAttribute(5, Scope);
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "cardPopup verticalGroup mediumPadding mediumGap");
            builder.AddAttribute(8, "style", "width: fit-content");
            builder.AddAttribute(9, Scope);

            // The two headings use different sequence numbers, so the diff treats them as separate
            // elements when IsEdit changes.
            if (IsEdit)
            {
                builder.OpenElement(10, "h3");
                builder.AddAttribute(11, Scope);
                builder.AddContent(12, GeneralLocalization.EventEdit);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(13, "h3");
                builder.AddAttribute(14, Scope);
                builder.AddContent(15, GeneralLocalization.EventAdd);
                builder.CloseElement();
            }

            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "horizontalGroup largeGap wrap");
            builder.AddAttribute(18, Scope);

            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "horizontalGroup smallGap");
            builder.AddAttribute(21, Scope);
            builder.OpenElement(22, "label");
            builder.AddAttribute(23, Scope);
            builder.AddContent(24, GeneralLocalization.StartTime);
            builder.CloseElement();
            builder.AddMarkupContent(25, "\n                    ");
            builder.OpenElement(26, "input");
            builder.AddAttribute(27, "type", "datetime-local");
            builder.AddAttribute(28, "class", "lineInput");
            // The shown value is formatted from Event.StartTime on each render, so a change made
            // to the Event elsewhere appears after the next render.
            builder.AddAttribute(29, "value", BindConverter.FormatValue(Event.StartTime, DateFormat, CultureInfo.InvariantCulture));
            // On change, the binder parses the input text with the same format and culture and
            // assigns the result straight to Event.StartTime. Because a property of Event is set
            // in place, Event must be a class, so the parent's own instance is the one modified.
            builder.AddAttribute(30, "onchange", EventCallback.Factory.CreateBinder(this, (DateTime value) => Event.StartTime = value, Event.StartTime, DateFormat, CultureInfo.InvariantCulture));
            // Marks value as the attribute this handler updates, so the renderer keeps the input's
            // DOM value in step with the bound field after a user edit.
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(31, Scope);
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(32, "\n                ");

            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "horizontalGroup smallGap");
            builder.AddAttribute(35, Scope);
            builder.OpenElement(36, "label");
            builder.AddAttribute(37, Scope);
            builder.AddContent(38, GeneralLocalization.EndTime);
            builder.CloseElement();
            builder.AddMarkupContent(39, "\n                    ");
            builder.OpenElement(40, "input");
            builder.AddAttribute(41, "type", "datetime-local");
            builder.AddAttribute(42, "class", "lineInput");
            builder.AddAttribute(43, "value", BindConverter.FormatValue(Event.EndTime, DateFormat, CultureInfo.InvariantCulture));
            // Same binding pattern as the start time, but it writes into Event.EndTime.
            builder.AddAttribute(44, "onchange", EventCallback.Factory.CreateBinder(this, (DateTime value) => Event.EndTime = value, Event.EndTime, DateFormat, CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(45, Scope);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();

            // The deep-link row appears only when editing.
            if (IsEdit)
            {
                builder.OpenElement(46, "div");
                builder.AddAttribute(47, "class", "verticalGroup tinyGap");
                builder.AddAttribute(48, Scope);
                builder.OpenElement(49, "label");
                builder.AddAttribute(50, Scope);
                builder.AddContent(51, GeneralLocalization.InAppDeeplink);
                builder.CloseElement();
                builder.AddMarkupContent(52, "\n                    ");
                builder.OpenElement(53, "span");
                builder.AddAttribute(54, "class", "copyLarge");
                // Clicking anywhere on the span copies the link.
                builder.AddAttribute(55, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CopyUrl));
                builder.AddAttribute(56, Scope);
                builder.OpenElement(57, "a");
                builder.AddAttribute(58, "href", Event.DeepLink);
                // Stops the anchor's click from bubbling up to the span, so following the link
                // itself does not also trigger the copy.
                builder.AddEventStopPropagationAttribute(59, "onclick", true);
                builder.AddAttribute(60, "class", "body2");
                builder.AddAttribute(61, Scope);
                builder.AddContent(62, Event.DeepLink);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(63, "div");
            builder.AddAttribute(64, "class", "horizontalGroup smallGap");
            builder.AddAttribute(65, Scope);
            builder.AddContent(66, GeneralLocalization.Featured);
            builder.AddMarkupContent(67, "\n                ");
            builder.OpenElement(68, "label");
            builder.AddAttribute(69, "class", "switch");
            builder.AddAttribute(70, Scope);
            builder.OpenElement(71, "input");
            builder.AddAttribute(72, "type", "checkbox");
            // A null format uses the default bool conversion; the checkbox writes its checked
            // state into Event.IsFeatured on change.
            builder.AddAttribute(73, "checked", BindConverter.FormatValue(Event.IsFeatured, null));
            builder.AddAttribute(74, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => Event.IsFeatured = value, Event.IsFeatured, null));
            builder.SetUpdatesAttributeName("checked");
            builder.AddAttribute(75, Scope);
            builder.CloseElement();
            builder.AddMarkupContent(76, "\n                    <span class=\"slider round\" b-s5m8r22vhx></span>");
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(77, "\n            ");

            builder.OpenElement(78, "div");
            builder.AddAttribute(79, "class", "horizontalGroup justify-content-between fullWidth smallGap");
            builder.AddAttribute(80, Scope);

            if (IsEdit)
            {
                builder.OpenElement(81, "button");
                // Rendered only in edit mode; it wraps the parent's DeleteEventCallback with this
                // component as receiver and does nothing else itself.
                builder.AddAttribute(82, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteEventCallback));
                builder.AddAttribute(83, "class", "button regular danger secondary");
                builder.AddAttribute(84, Scope);
                builder.AddContent(85, GeneralLocalization.Delete);
                builder.CloseElement();
            }

            builder.OpenElement(86, "div");
            builder.AddAttribute(87, "class", "horizontalGroup smallGap align-self-end");
            builder.AddAttribute(88, Scope);
            builder.OpenElement(89, "button");
            // Cancel only forwards the click to CloseCallback; edits the bindings have already
            // written into Event are not undone here.
            builder.AddAttribute(90, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseCallback));
            builder.AddAttribute(91, "class", "button regular secondary");
            builder.AddAttribute(92, Scope);
            builder.AddContent(93, GeneralLocalization.Cancel);
            builder.CloseElement();

            // Exactly one primary button is emitted, chosen by IsEdit, and each forwards to its
            // own parent callback under its own sequence numbers.
            if (IsEdit)
            {
                builder.OpenElement(94, "button");
                builder.AddAttribute(95, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, UpdateEventCallback));
                builder.AddAttribute(96, "class", "button regular primary");
                builder.AddAttribute(97, Scope);
                builder.AddContent(98, GeneralLocalization.Update);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(99, "button");
                builder.AddAttribute(100, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddEventCallback));
                builder.AddAttribute(101, "class", "button regular primary");
                builder.AddAttribute(102, Scope);
                builder.AddContent(103, GeneralLocalization.Add);
                builder.CloseElement();
            }

            // Closes, in order, the inner button group, the button row, the popup card, the
            // overlay and the outer hidden div.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
