/*
 * Desktop-only top bar with a "view all" button on the left that raises OnClose, and the caller's
 * ChildContent on the right.
 */
using SolbeVan.Client.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

#pragma warning disable CA2007

namespace SolbeVan.Client.Shared;

public class DesktopViewTopBar : LayoutComponentBase
{
    [Parameter]
    public EventCallback OnClose { get; set; }

    /// <summary>
    /// Marked null!, so callers are expected to supply content; a null fragment passed to
    /// AddContent renders nothing.
    /// </summary>
    [Parameter]
    public RenderFragment ChildContent { get; set; } = null!;

    [Inject]
    IStringLocalizer<GeneralLocalization> Loc { get; set; } = default!;

    protected override void
        BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder
            builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class",
            "viewHorizontal show-in-desktop justify-content-between");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "leftSide");

        builder.OpenElement(4, "button");
        builder.AddAttribute(5, "class", "button regular secondary");
        // The button's click goes straight to the parent's OnClose callback.
        builder.AddAttribute(6, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnClose));

        builder.AddContent(7, GeneralLocalization.ViewAll);
        builder.CloseElement();
        
        builder.CloseElement();

        builder.AddMarkupContent(8, "\n    ");
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "rightSide");
        builder.AddContent(11, ChildContent);
        builder.CloseElement();

        builder.CloseElement();
    }
}
