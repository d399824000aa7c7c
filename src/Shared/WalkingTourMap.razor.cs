/*
 * Renders a map container and, once it exists in the page, passes the tour's map points to a
 * JavaScript map routine, which is asked to release the map on disposal.
 */
using System;
using System.Threading.Tasks;
using Culture_Models.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace SolbeVan.Client.Shared
{
    public class WalkingTourMap : ComponentBase, IDisposable
    {
        [Inject]
        private IJSRuntime JsRuntime { get; set; }

        [Parameter]
        public WalkingTour Tour { get; set; } = new WalkingTour();

        private bool _hasRenderedMap = false;

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<div id=\"walkingTourMap\" class=\"locationsMap\"></div>");
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // The div must already be in the DOM before the script can draw into it, so only the
            // first render calls it.
            if (firstRender)
            {
                await JsRuntime.InvokeVoidAsync("Maps.WalkingTour", Tour.MapPoints);
                // Set only after the call completes, so disposal skips cleanup when no map was
                // drawn.
                _hasRenderedMap = true;
            }
        }

        public async void Dispose()
        {
            if (_hasRenderedMap)
                await JsRuntime.InvokeVoidAsync("Maps.MapDispose", Tour);
        }
    }
}
