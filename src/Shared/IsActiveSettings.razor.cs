/*
 * Declares the inputs of a component bound to an IActive object: an edit flag, a change callback
 * and an injected general-text localizer.
 */
using Culture_Models.Interfaces;
using Culture_Models.Models;
using SolbeVan.Client.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace SolbeVan.Client.Shared
{
    public partial class IsActiveSettings
    {
        [Parameter]
        public bool Editable { get; set; }

        /// <summary>
        /// The type is a nullable interface, so any IActive model fits, or none.
        /// </summary>
        [Parameter]
        public IActive? Activatable { get; set; }

        [Parameter]
        public EventCallback CheckForChanges {get; set;}

        [Inject]
        private IStringLocalizer<GeneralLocalization> Loc { get; set; }
    }
}
