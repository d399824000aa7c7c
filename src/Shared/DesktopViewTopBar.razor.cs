using SolbeVan.Client.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

#pragma warning disable CA2007

namespace SolbeVan.Client.Shared;

/// <summary>
/// Desktop-only header bar. It uses its own ChildContent parameter for the right-hand side, not the
/// layout Body.
/// </summary>
public class DesktopViewTopBar : LayoutComponentBase
{
    [Parameter]
    public EventCallback OnClose { get; set; }

    [Parameter]
    public RenderFragment ChildContent { get; set; } = null!;

    [Inject]
    IStringLocalizer<GeneralLocalization> Loc { get; set; } = default!;

    protected override void
        BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder
            __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class",
            "viewHorizontal show-in-desktop justify-content-between");

        __builder.OpenElement(2, "div");
        __builder.AddAttribute(3, "class", "leftSide");

        __builder.OpenElement(4, "button");
        __builder.AddAttribute(5, "class", "button regular secondary");
        // The "View all" button only raises OnClose; any navigation or closing is up to the
        // parent.
        __builder.AddAttribute(6, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnClose));

        __builder.AddContent(7, GeneralLocalization.ViewAll);
        __builder.CloseElement();
        
        __builder.CloseElement();

        __builder.AddMarkupContent(8, "\n    ");
        __builder.OpenElement(9, "div");
        __builder.AddAttribute(10, "class", "rightSide");
        // Caller-supplied content fills the right side; the left side always holds the single
        // button.
        __builder.AddContent(11, ChildContent);
        __builder.CloseElement();

        __builder.CloseElement();
    }
}
