/*
 * Declares the inputs a parent gives this component: an edit flag, GPS data that may be null, an
 * edit callback, and an injected localizer for general texts.
 */
using Culture_Models.Models;
using SolbeVan.Client.Handlers;
using SolbeVan.Client.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace SolbeVan.Client.Shared
{
    public partial class GpsDataBlock
    {
        [Parameter]
        public bool Editable { get; set; }

        [Parameter]
        public GPSData? GpsData { get; set; }

        [Parameter]
        public EventCallback GpsEdited { get; set; }

        [Inject]
        private IStringLocalizer<GeneralLocalization> Loc { get; set; }
    }
}
