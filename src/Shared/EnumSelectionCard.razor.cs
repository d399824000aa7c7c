/*
 * Renders a titled card that shows one value of an enum type T. The header, the divider and a
 * single item row are always built. The item is a read-only span with the localized name of
 * Selected, or, when Editable is set, a nested EnumSelection<T> dropdown. The dropdown receives
 * the choices, the current value and the change handler straight from this card's own parameters.
 */
using SolbeVan.Client.Handlers;
using SolbeVan.Client.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace SolbeVan.Client.Shared
{
    public class EnumSelectionCard<T> : ComponentBase where T : struct, System.Enum
    {
        /// <summary>
        /// Added as a bare attribute to each element this card emits, including the divider markup,
        /// so style rules scoped to this attribute match them; the nested EnumSelection component
        /// is not given it.
        /// </summary>
        private const string Scope = "b-jvv094rg0v";

        [Parameter]
        public Action<T> SelectionChanged { get; set; }

        [Parameter]
        public string Header { get; set; } = string.Empty;

        [Parameter]
        public T Selected { get; set; }

        [Parameter]
        public T[] ValidModes { get; set; } = Enum.GetValues<T>();

        [Parameter]
        public bool Editable { get; set; } = false;

        [Inject]
        private IStringLocalizer<EnumLocalization> Loc { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed literals, and the two branches use distinct ones, so the
            // renderer's diff can tell the dropdown from the span when Editable changes.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "cardListBase");
            builder.AddAttribute(2, Scope);

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "cardListHeader");
            builder.AddAttribute(5, Scope);
            builder.OpenElement(6, "h1");
            builder.AddAttribute(7, Scope);
            builder.AddContent(8, Header);
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(9, "\n    <div class=\"line-divider\" b-jvv094rg0v></div>\n    ");

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "cardListItems");
            builder.AddAttribute(12, Scope);
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "cardListItem");
            builder.AddAttribute(15, Scope);

            if (Editable)
            {
                // The card stores no selection of its own: what it shows is whatever the parent
                // passes in Selected, and a choice made in the dropdown reaches the parent only
                // through SelectionChanged.
                builder.OpenComponent<EnumSelection<T>>(16);
                builder.AddAttribute(17, "ValidModes", ValidModes);
                builder.AddAttribute(18, "SelectionChanged", SelectionChanged);
                builder.AddAttribute(19, "Display", SharedConstants.DisplayType.Dropdown);
                builder.AddAttribute(20, "Selected", Selected);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenElement(21, "span");
                builder.AddAttribute(22, Scope);
                // The enum member name is upper-cased in the invariant culture to form the resource
                // key, so a member Foo needs a FOO entry; a missing key makes the localizer return
                // the key text itself.
                builder.AddContent(23, Loc[Selected.ToString().ToUpperInvariant()].Value);
                builder.CloseElement();
            }

            // Closes, in order, the item row, the items container and the outer card.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
