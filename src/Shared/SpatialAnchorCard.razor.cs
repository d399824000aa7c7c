/*
 * Shows one SpatialAnchor as a card whose header, type and editability are set by the parent.
 * Deletion is not done here; the card passes the anchor's id to the parent through
 * RequestDeletion. Name and key edits and other possible changes go out through further callback
 * parameters.
 */
using System;
using Culture_Models.Models;
using SolbeVan.Client.Handlers;
using SolbeVan.Client.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace SolbeVan.Client.Shared;

public partial class SpatialAnchorCard: ComponentBase
{
    [Parameter] public bool Editable { get; set; } = false;
    [Parameter] public SpatialAnchor? SpatialAnchor { get; set; }
    [Parameter] public AnchorType Type { get; set; }
    [Parameter] public string Header { get; set; } = "";
    
    [Parameter]
    public EventCallback<string> RequestDeletion { get; set; } = new();
    
    [Parameter]
    public EventCallback PossibleChangeOccured { get; set; }
    
    [Parameter]
    public Action<string>? SceneNameChanged { get; set; }
    [Parameter]
    public Action<string>? SceneKeyChanged { get; set; }

    [Inject] private IStringLocalizer<GeneralLocalization> Loc { get; set; } = null!;
    
    private void Delete()
    {
        // With no anchor there is no id to report, so the request is dropped.
        if (SpatialAnchor is null)
        {
            return;
        }

        // The returned task is not awaited, so Delete returns before the parent's handler
        // finishes.
        RequestDeletion.InvokeAsync(SpatialAnchor.SpatialAnchorId);
    }
    
}
