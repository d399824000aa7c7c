/*
 * Declares the inputs of a card for one achievement stage: the stage itself, whether it is
 * editable, and callbacks for HTTP errors, removal (taking a string) and change notification to
 * the parent, with text localized through the injected Loc.
 */
using Culture_Models.Models;
using SolbeVan.Client.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using static SolbeVan.Client.Handlers.SharedConstants;

namespace SolbeVan.Client.Shared;

public partial class AchievementStageCard
{
    [Parameter]
    public bool Editable { get; set; }
    [Parameter]
    public AchievementStage? Stage { get; set; }
    [Parameter]
    public Action<SyncRequestResponse, Action>? HttpErrorOccurred { get; set; }
    [Parameter]
    public Action<string>? RemoveItem { get; set; }
    [Inject]
    private IStringLocalizer<GeneralLocalization> Loc { get; set; } = null!;
    [Parameter]
    public EventCallback ChangeCallback { get; set; }
}
