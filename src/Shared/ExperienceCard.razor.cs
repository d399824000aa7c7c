/*
 * Blazor component logic for a card that shows one experience in a chosen language. On
 * initialization it loads the experience by id, except on the add page. It then lets the user
 * upload a primary image, go to the edit page, switch language or remove the card from an outing.
 * Image errors, HTTP errors, language changes and removals go to parent callbacks, and
 * ChangeCallback runs after each upload.
 */
using SolbeVan.Client.Handlers;
using SolbeVan.Client.Localization;
using Culture_Models.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using DataBaseHandler = SolbeVan.Client.Handlers.DataBaseHandler;
using PageType = SolbeVan.Client.Handlers.SharedConstants.PageType;
using SyncRequestResponse = SolbeVan.Client.Handlers.SharedConstants.SyncRequestResponse;

namespace SolbeVan.Client.Shared
{
    public partial class ExperienceCard
    {
        [Inject]
        private IStringLocalizer<GeneralLocalization> Loc { get; set; } = default!;

        [Parameter]
        public PageType Page { get; set; } = PageType.Experiences;

        [Parameter]
        public string ExperienceId { get; set; } = default!;

        [Inject]
        private DataBaseHandler DataHandler { get; set; } = default!;

        [Inject]
        private NavigationManager Navigation { get; set; } = default!;

        [Parameter]
        public string NavigationOnClicked { get; set; } = string.Empty;

        [Parameter]
        public EventCallback ChangeCallback { get; set; }

        [Parameter]
        public bool ShowEditButton { get; set; } = true;

        [Parameter]
        public Experience? Experience { get; set; }

        [Parameter]
        public string Style { get; set; } = string.Empty;

        [Parameter]
        public Language Language { get; set; }

        [Parameter]
        public Action<ImageError>? ImageErrorOccurred { get; set; }

        [Parameter]
        public Action<SyncRequestResponse, Action>? HttpErrorOccurred { get; set; }

        [Parameter]
        public Action<string>? RemoveFromOuting { get; set; }

        [Parameter]
        public Action<Language>? LanguageChanged { get; set; }

        private bool IsProcessingImg { get; set; }

        /// <summary>
        /// Reads and writes the localized name for the current Language. With no Experience, get
        /// returns an empty string and set does nothing. Description below works the same way.
        /// </summary>
        private string Name
        {
            set => Experience?.NameLoc.Set(Language, value);
            get => Experience?.NameLoc.Get(Language) ?? string.Empty;
        }

        private string Description
        {
            set => Experience?.DescLoc.Set(Language, value);
            get => Experience?.DescLoc.Get(Language) ?? string.Empty;
        }

        /// <inheritdoc />
        protected override async Task OnInitializedAsync()
        {
            // On the add page, or with no id, the Experience parameter is kept as given. A null
            // lookup result below also leaves it unchanged.
            if (Page == PageType.ExperienceAdd || string.IsNullOrEmpty(ExperienceId))
                return;

            var experience = await DataHandler.GetExperienceById(ExperienceId);

            if (experience != null)
                Experience = experience;
        }

        private async Task UploadImg(InputFileChangeEventArgs e)
        {
            if (Experience == null)
                return;

            // The flag is true only while the upload is awaited. StateHasChanged re-renders with
            // it reset before the parent is notified.
            IsProcessingImg = true;

            await DataHandler.UploadPrimaryImageGeneric(Experience, e.File, ImageUrls.ImageType.Small480, ImageErrorOccurred, HttpErrorOccurred);

            IsProcessingImg = false;

            StateHasChanged();

            await ChangeCallback.InvokeAsync();

        }

        private void EditExperience()
        {
            // The relative route resolves against the app's base URI. forceLoad false keeps
            // client-side routing, and replace false adds a history entry.
            if (Experience != null) Navigation.NavigateTo($"experienceedit/{Experience.Id}", false, false);
        }

        private void ChangeLanguage(Language language)
        {
            // Language is a parameter, so a parent re-render can overwrite this local value.
            // LanguageChanged lets the parent keep its own value in step.
            Language = language;
            LanguageChanged?.Invoke(Language);
            StateHasChanged();
        }

        private void RemoveExperienceFromOuting(MouseEventArgs e)
        {
            // Only the id is passed on, and the parent carries out the removal.
            if (Experience != null)
                RemoveFromOuting?.Invoke(Experience.Id);
        }
    }
}
