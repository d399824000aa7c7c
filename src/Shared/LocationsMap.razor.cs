/*
 * Emits an empty map container and, once after the first render, passes the map data to the
 * JavaScript function Maps.LocationsMap. When the component is disposed, it calls Maps.MapDispose.
 * The container is emitted only when AlwaysShow is set or at least one experience or sound was
 * passed.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Culture_Models.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace SolbeVan.Client.Shared;

public class LocationsMap : ComponentBase, IDisposable
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (AlwaysShow || Experience != null || Sound != null || Experiences.Count > 0 || Sounds.Count > 0)
        {
            builder.AddMarkupContent(0, "<div id=\"locationsMap\" class=\"locationsMap\"></div>");
        }
    }

    [Parameter]
    public bool AlwaysShow { get; set; } = false;

    [Parameter]
    public Experience? Experience { get; set; }

    [Parameter]
    public List<Experience> Experiences { get; set; } = new();

    [Parameter]
    public Sound? Sound { get; set; }

    [Parameter]
    public bool IsEdit { get; set; }

    [Parameter]
    public List<Sound> Sounds { get; set; } = new();

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // This runs only on the first render, so parameter values that change later are never
            // sent to the map again.
            await JsRuntime.InvokeVoidAsync("Maps.LocationsMap", Experience, Sound, Experiences, Sounds, IsEdit);
            _hasRenderedMap = true;
        }
    }

    [Inject]
    private IJSRuntime JsRuntime { get; set; } = default!;

    /// <summary>
    /// Set only after the init call returns, so disposal skips Maps.MapDispose when the map was
    /// never set up.
    /// </summary>
    private bool _hasRenderedMap = false;

    public async void Dispose()
    {
        if (_hasRenderedMap)
        {
            await JsRuntime.InvokeVoidAsync("Maps.MapDispose");
        }
    }
}
