using Culture_Models.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace SolbeVan.Client.Shared
{
    public class PointSelectionMap : ComponentBase, IDisposable
    {
        /// <summary>
        /// Initial search term to search for points on the map after it's been initialized
        /// </summary>
        [Parameter]
        public string InitialSearch { get; set; } = string.Empty;

        /// <summary>
        /// The center the map view will initialize to
        /// </summary>
        [Parameter]
        public GPSData Center { get; set; }
        /// <summary>
        /// The maximum amount of locations that will be returned from a search
        /// </summary>
        [Parameter]
        public int MaxCount { get; set; } = 10;
        /// <summary>
        /// Callback that's triggered when results are returned from a request
        /// </summary>
        [Parameter]
        public Action<ItemLocation[]> OnResultsFound { get; set; }
        /// <summary>
        /// Callback that's triggered when a single result is returned from the map
        /// </summary>
        [Parameter]
        public Action<ItemLocation> OnResultFound { get; set; }
        /// <summary>
        /// Points that will be displayed on the map. Key: DisplayName
        /// </summary>
        [Parameter]
        public Dictionary<string, List<ItemLocation>> Points
        {
            // Setting the dictionary pushes it to the map straight away once the map exists;
            // changing the dictionary in place sends nothing.
            get
            {
                return _points;
            }
            set
            {
                _points = value;
                // Before the first render this returns early, and the points go out with the map's
                // setup call.
                PointsUpdated();
            }
        }
        private Dictionary<string, List<ItemLocation>> _points = new();

        [Inject]
        private IJSRuntime JsRuntime { get; set; }
        private bool _hasRenderedMap = false;
        private string _cursorType;

        [Parameter]
        public string CursorType
        {
            get
            {
                return _cursorType;
            }
            set
            {
                _cursorType = value;
                CursorUpdated();
            }
        }
        /// <summary>
        /// These are static because JavaScript calls static methods. All instances share these
        /// handlers, and the most recently initialized map receives the results.
        /// </summary>
        private static Action<ItemLocation[]> ResultsForwarder { get; set; }
        private static Action<ItemLocation> ResultForwarder { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<div id=\"poiSelectionMap\" class=\"pointSelectionMap\"></div>");
        }

        protected override void OnInitialized()
        {
            // SearchPoints is static, so outside code triggers a search on the most recently
            // initialized map.
            SearchPoints = SearchPointsOnMap;
            ResultsForwarder = OnResultsFound;
            ResultForwarder = OnResultFound;

        }
        [JSInvokable("ResultsFound")]
        public static void ResultsFound(ItemLocation[] results)
        {
            ResultsForwarder?.Invoke(results);
        }
        [JSInvokable("ResultFound")]
        public static void ResultFound(ItemLocation result)
        {
            ResultForwarder?.Invoke(result);
        }
        public static Action<string> SearchPoints { get; set; }

        private async void SearchPointsOnMap(string query)
        {
            await this.JsRuntime.InvokeVoidAsync("Maps.SearchPoi",
                query,
                MaxCount);
        }
        private async void PointsUpdated()
        {
            // Until the map is set up in JS, updates are dropped. The current value is read during
            // first render, so nothing is lost.
            if (!_hasRenderedMap)
            { return; }

            await this.JsRuntime.InvokeVoidAsync("Maps.UpdatePoiPoints",
                _points);
        }
        private async void CursorUpdated()
        {
            if (!_hasRenderedMap)
            { return; }

            await this.JsRuntime.InvokeVoidAsync("Maps.ChangeCursor", _cursorType);
        }
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // A missing Center becomes coordinates (0, 0). The map is set up only after the
                // first render, because the container div has to exist in the DOM first.
                var points = _points;
                var cursorType = _cursorType;
                await this.JsRuntime.InvokeVoidAsync("Maps.PoiSelection",
                Center?.Longitude ?? 0d,
                Center?.Latitude ?? 0d,
                _points,
                _cursorType
                );
                // The flag is set only once the setup call has finished, so setter updates and
                // disposal skip the JS calls before then; values set meanwhile are sent now.
                _hasRenderedMap = true;
                if (_points != points)
                {
                    PointsUpdated();
                }
                if (_cursorType != cursorType)
                {
                    CursorUpdated();
                }
                if (!string.IsNullOrEmpty(InitialSearch))
                {
                    // The initial search runs only after setup, since it relies on the map
                    // existing.
                    SearchPointsOnMap(InitialSearch);
                }
            }
        }

        /// <summary>
        /// The JS map is torn down only if it was created. The static forwarders are cleared unless
        /// a newer map has already taken them over.
        /// </summary>
        public async void Dispose()
        {
            if (SearchPoints?.Target == this)
            {
                SearchPoints = null;
                ResultsForwarder = null;
                ResultForwarder = null;
            }
            if (_hasRenderedMap)
            {
                await this.JsRuntime.InvokeVoidAsync("Maps.MapDispose");
            }
        }
    }
}
