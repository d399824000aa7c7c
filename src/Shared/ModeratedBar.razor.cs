using System;
using SolbeVan.Client.Handlers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using SolbeVan.Client.Localization;
using Culture_Models.Models;

namespace SolbeVan.Client.Shared;

/// <summary>
/// Shows the current moderation stage and one action button whose label depends on that stage; the
/// parent decides what ButtonClicked does.
/// </summary>
public class ModeratedBar : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "horizontalGroupSpaceBetween mediumGap");
        __builder.OpenElement(2, "h1");
        __builder.AddAttribute(3, "class", "body1 allCaps");
        // The status label is looked up by the enum name, so each ModeratedStatus value needs a
        // matching localization key.
        __builder.AddContent(4, (string)Loc[Status.ToString()]);
        __builder.CloseElement();

        // Each stage maps to a single action: Drafting creates a new draft, Live edits, Editing
        // cancels (in the danger style), Moderation submits.
        switch (Status)
        {
            case ModeratedEntity.ModeratedStatus.Drafting:
                __builder.OpenElement(5, "button");
                __builder.AddAttribute(6, "class", "button regular primary");
                __builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ButtonClicked));
                __builder.AddContent(8, GeneralLocalization.CreateNewDraft);
                __builder.CloseElement();
                break;

            case ModeratedEntity.ModeratedStatus.Live:
                __builder.OpenElement(9, "button");
                __builder.AddAttribute(10, "class", "button regular primary");
                __builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ButtonClicked));
                __builder.AddContent(12, GeneralLocalization.Edit);
                __builder.CloseElement();
                break;

            case ModeratedEntity.ModeratedStatus.Editing:
                __builder.OpenElement(13, "button");
                __builder.AddAttribute(14, "class", "button regular danger");
                __builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ButtonClicked));
                __builder.AddContent(16, GeneralLocalization.Cancel);
                __builder.CloseElement();
                break;

            case ModeratedEntity.ModeratedStatus.Moderation:
                __builder.OpenElement(17, "button");
                __builder.AddAttribute(18, "class", "button regular primary");
                __builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ButtonClicked));
                __builder.AddContent(20, GeneralLocalization.Submit);
                __builder.CloseElement();
                break;

            default:
                // Any status not handled above stops rendering with an exception, so adding a new
                // ModeratedStatus value needs a case here.
                throw new ArgumentOutOfRangeException();
        }

        __builder.CloseElement();
    }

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
