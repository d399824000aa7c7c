/*
 * Shows a link to the given deep link, plus a clipboard icon that copies the same address through
 * ClipboardService. With no DeepLink, nothing is rendered.
 */
using Culture_Models.Interfaces;
using SolbeVan.Client.Handlers;
using SolbeVan.Client.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

#pragma warning disable CA2007

namespace SolbeVan.Client.Shared;

public class Deeplink : ComponentBase
{
    [Parameter]
    public IDeepLink? DeepLink { get; set; }

    /// <summary>
    /// Copies the same string that the link uses as its href.
    /// </summary>
    void CopyToClipBoard()
    {
        if (DeepLink == null)
            return;

        Clipboard.WriteTextAsync(DeepLink.DeepLink);
    }

    [Inject]
    IStringLocalizer<EnumLocalization> Loc { get; set; } = default!;

    [Inject]
    ClipboardService Clipboard { get; set; } = default!;

    protected override void
        BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder
            builder)
    {
        // This null check guards all the markup. The link text is a fixed localized label, not the
        // address itself.
        if (DeepLink != null)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "horizontalGroup tinyGap horizontalCenter");
            builder.OpenElement(2, "a");
            builder.AddAttribute(3, "href", DeepLink.DeepLink);
            builder.AddContent(4, GeneralLocalization.InAppDeeplink);
            builder.CloseElement();

            builder.AddMarkupContent(5, "\n        ");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "ti ti-button-small ti-clipboard");
            builder.AddAttribute(8, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, CopyToClipBoard));
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
