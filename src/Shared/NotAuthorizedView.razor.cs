using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using SolbeVan.Client.Localization;

namespace SolbeVan.Client.Shared;

/// <summary>
/// Page shown when the user lacks permission; it shows only a localized heading.
/// </summary>
public class NotAuthorizedView : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "list-spacer viewPage");
        __builder.OpenElement(2, "h1");
        __builder.AddContent(3, GeneralLocalization.NotAuthorized);
        __builder.CloseElement();
        __builder.CloseElement();
    }

    [Inject]
    private IStringLocalizer<GeneralLocalization> Loc { get; set; } = default!;
}
