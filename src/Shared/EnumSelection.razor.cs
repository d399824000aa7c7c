/*
 * Backs a generic Blazor picker over the values of enum type T. At initialization, Selected is
 * forced into ValidModes. Both initialization and each parsed change event go through
 * SetSelection, which stores the value and notifies SelectionChanged.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using SolbeVan.Client.Localization;
using SolbeVan.Client.Handlers;
using SharedConstants = SolbeVan.Client.Handlers.SharedConstants;

namespace SolbeVan.Client.Shared;
    public partial class EnumSelection<T> where T : struct, Enum
    {
        [Parameter] public Action<T>? SelectionChanged { get; set; }

        [Parameter] public SharedConstants.DisplayType Display { get; set; }

        [Parameter] public T[] ValidModes { get; set; } = Enum.GetValues<T>();

        [Parameter] public T Selected { get; set; }

        [Parameter] public string LocalizationModifier { get; set; } = string.Empty;

        [Parameter] public string Class { get; set; } = string.Empty;

        [Inject] private IStringLocalizer<EnumLocalization> Loc { get; set; } = null!;
        
        private void OnSelectionChanged(ChangeEventArgs e)
        {
            // A null value becomes an empty string, which fails to parse, so unparseable input
            // leaves the selection unchanged and fires no callback.
            if (Enum.TryParse(e.Value?.ToString() ?? "", out T result)) SetSelection(result);
        }

        private void SetSelection(T mode)
        {
            Selected = mode;
            SelectionChanged?.Invoke(mode);
        }

        protected override void OnInitialized()
        {
            if (!ValidModes.Contains(Selected))
            {
                // If ValidModes is empty, this yields default(T), the enum's zero value.
                Selected = ValidModes.FirstOrDefault();
            }

            // Runs even when nothing changed, so the parent's callback fires once at startup with
            // the effective value.
            SetSelection(Selected);
        }

        private bool IsCurrently(T mode)
        {
            return mode.Equals(Selected);
        }
    }
