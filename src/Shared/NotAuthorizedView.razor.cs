/*
 * Renders a page-styled heading with the not-authorized text.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using SolbeVan.Client.Localization;

namespace SolbeVan.Client.Shared;

public class NotAuthorizedView : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "list-spacer viewPage");
        builder.OpenElement(2, "h1");
        // The text comes from the static GeneralLocalization.NotAuthorized member, not through the
        // injected Loc localizer.
        builder.AddContent(3, GeneralLocalization.NotAuthorized);
        builder.CloseElement();
        builder.CloseElement();
    }

    [Inject]
    private IStringLocalizer<GeneralLocalization> Loc { get; set; } = default!;
}
