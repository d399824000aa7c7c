/*
 * Shows a moderation status heading with one action button beside it, and Status chooses both. The
 * heading text is the localized string keyed by the enum member's name. Each of the four known
 * statuses has its own button label and style: Drafting gives create new draft, Live gives edit,
 * Editing gives a danger-styled cancel and Moderation gives submit. Every button raises the same
 * ButtonClicked callback, so the parent must read Status to know which action was meant.
 */
using System;
using SolbeVan.Client.Handlers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using SolbeVan.Client.Localization;
using Culture_Models.Models;

namespace SolbeVan.Client.Shared;

public class ModeratedBar : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "horizontalGroupSpaceBetween mediumGap");
        builder.OpenElement(2, "h1");
        builder.AddAttribute(3, "class", "body1 allCaps");
        builder.AddContent(4, (string)Loc[Status.ToString()]);
        builder.CloseElement();

        // Each case uses its own sequence numbers, so a status change replaces the button frame
        // rather than patching one in place.
        switch (Status)
        {
            case ModeratedEntity.ModeratedStatus.Drafting:
                builder.OpenElement(5, "button");
                builder.AddAttribute(6, "class", "button regular primary");
                builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ButtonClicked));
                builder.AddContent(8, GeneralLocalization.CreateNewDraft);
                builder.CloseElement();
                break;

            case ModeratedEntity.ModeratedStatus.Live:
                builder.OpenElement(9, "button");
                builder.AddAttribute(10, "class", "button regular primary");
                builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ButtonClicked));
                builder.AddContent(12, GeneralLocalization.Edit);
                builder.CloseElement();
                break;

            case ModeratedEntity.ModeratedStatus.Editing:
                builder.OpenElement(13, "button");
                builder.AddAttribute(14, "class", "button regular danger");
                builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ButtonClicked));
                builder.AddContent(16, GeneralLocalization.Cancel);
                builder.CloseElement();
                break;

            case ModeratedEntity.ModeratedStatus.Moderation:
                builder.OpenElement(17, "button");
                builder.AddAttribute(18, "class", "button regular primary");
                builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ButtonClicked));
                builder.AddContent(20, GeneralLocalization.Submit);
                builder.CloseElement();
                break;

            // Any status outside the four cases throws while rendering, so a new enum member needs
            // its own case here.
            default:
                throw new ArgumentOutOfRangeException();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Drives both the heading key and the button choice; the component keeps no other state.
    /// </summary>
    [Parameter]
    public ModeratedEntity.ModeratedStatus Status { get; set; }

    [Parameter]
    public EventCallback ButtonClicked { get; set; }

    [Inject]
    private IStringLocalizer<GeneralLocalization> Loc { get; set; } = default!;

    [Inject]
    private System.Net.Http.HttpClient Http { get; set; } = default!;

    [Inject]
    private NavigationManager Navigation { get; set; } = default!;

    [Inject]
    private DataBaseHandler DataHandler { get; set; } = default!;

}
