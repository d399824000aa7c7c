/*
 * Draws a mobile-only top bar with a fixed logo on the left, a spacer that pushes the rest right,
 * and a close icon whose click raises OnClose.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace SolbeVan.Client.Shared;

public class MobileViewTopBar : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "viewTopBar show-in-mobile");
        builder.AddMarkupContent(2, "<div><img class=\"topLogo\" src=\"/images/RENRAVO-Logo-2020-Colour-Black.svg\"></div>\n    <div style=\"flex-grow: 1\"></div>\n    ");
        builder.OpenElement(3, "div");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "ti ti-x ti-button engageGrey");
        builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClose));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// When the parent binds nothing, the default EventCallback makes the close click do nothing.
    /// </summary>
    [Parameter]
    public EventCallback OnClose { get; set; }
}
