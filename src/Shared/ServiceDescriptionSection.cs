/*
 * Renders one description card: a heading group that prints the subheading above the heading, then
 * the caller's ChildContent, then the description paragraph. When button text is given, a button
 * follows that invokes ButtonClicked. The string parameters default to empty, so an unset value
 * renders as empty text rather than null.
 */
#pragma warning disable 1591

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace SolbeVan.Client.Shared
{
    public class ServiceDescriptionSection : LayoutComponentBase
    {
        /// <summary>
        /// Valueless attribute put on each element built here; its value differs from the parent
        /// component's token, so each component marks only its own elements.
        /// </summary>
        private const string ScopeId = "b-yuth7kx5ts";

        [Parameter]
        public RenderFragment ChildContent { get; set; }

        [Parameter]
        public EventCallback<MouseEventArgs> ButtonClicked { get; set; }

        [Parameter]
        public string Header { get; set; } = string.Empty;

        [Parameter]
        public string SubHeader { get; set; } = string.Empty;

        [Parameter]
        public string Description { get; set; } = string.Empty;

        [Parameter]
        public string Button { get; set; } = string.Empty;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "descriptionCard");
            builder.AddAttribute(2, ScopeId);

            builder.OpenElement(3, "hgroup");
            builder.AddAttribute(4, "class", "header2");
            builder.AddAttribute(5, ScopeId);
            builder.OpenElement(6, "p");
            builder.AddAttribute(7, ScopeId);
            builder.AddContent(8, SubHeader);
            builder.CloseElement();
            builder.AddMarkupContent(9, "\n        ");
            builder.OpenElement(10, "h2");
            builder.AddAttribute(11, ScopeId);
            builder.AddContent(12, Header);
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(13, "\n    ");
            // The artwork fragment goes between the headings and the description; a null fragment
            // adds nothing.
            builder.AddContent(14, ChildContent);
            builder.AddMarkupContent(15, "\n    ");

            builder.OpenElement(16, "p");
            builder.AddAttribute(17, ScopeId);
            builder.AddContent(18, Description);
            builder.CloseElement();

            // A null or empty Button suppresses the whole button, so ButtonClicked cannot be
            // reached for that card.
            if (!string.IsNullOrEmpty(Button))
            {
                builder.OpenElement(19, "button");
                builder.AddAttribute(20, "class", "button regular primary");
                // The caller's callback becomes the click handler; the parent built it with itself
                // as receiver, so the handler runs in the parent.
                builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ButtonClicked));
                builder.AddAttribute(22, ScopeId);
                builder.AddContent(23, Button);
                builder.CloseElement();
            }

            builder.CloseElement();
        }
    }
}
#pragma warning restore 1591
