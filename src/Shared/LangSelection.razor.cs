/*
 * Keeps a selected Language within an allowed list and reports each selection through
 * SelectionChanged. OnInitialized first brings Selected into Languages, and afterwards
 * PickLanguage turns change-event values into enum members; both go through SetSelection, which
 * stores the value and invokes the callback.
 */
using System;
using System.Linq;
using Culture_Models.Models;
using SolbeVan.Client.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace SolbeVan.Client.Shared
{
    public partial class LangSelection
    {
        /// <summary>
        /// Defaults to every content language (each value once, without None); an empty array renders no
        /// selector at all.
        /// </summary>
        [Parameter]
        public Language[] Languages { get; set; } = Enum.GetValues<Language>().Distinct().Where(l => l != Language.None).ToArray();

        [Parameter]
        public Language Selected { get; set; }

        [Parameter]
        public Action<Language>? SelectionChanged { get; set; }

        [Inject]
        private IStringLocalizer<EnumLocalization> Loc { get; set; } = default!;

        private void PickLanguage(ChangeEventArgs e)
        {
            // Lowercasing does no harm because the parse below ignores case; a null or empty value
            // leaves the selection unchanged.
            string? name = e.Value?.ToString()?.ToLower();
            if (string.IsNullOrEmpty(name))
                return;

            // A value that names no enum member is dropped silently and raises no callback.
            if (Enum.TryParse(name, true, out Language language))
                SetSelection(language);

            return;
        }

        protected override void OnInitialized()
        {
            // With an empty Languages array, FirstOrDefault yields default(Language), and the
            // callback still fires once at start-up.
            if (!Languages.Contains(Selected)) 
                Selected = Languages.FirstOrDefault();

            SetSelection(Selected);
        }

        private void SetSelection(Language language)
        {
            Selected = language;
            SelectionChanged?.Invoke(language);
        }

        /// <summary>
        /// This comparison drives which option shows as selected, by plain enum equality.
        /// </summary>
        private bool IsSelected(Language language) => Equals(language, Selected);
    }
}
