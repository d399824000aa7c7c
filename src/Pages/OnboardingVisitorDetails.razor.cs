/*
 * Code-behind for an authorized onboarding step where a visitor tour's name, description and image
 * are edited before sharing. On load it fetches the user's data and picks a tour progress record:
 * the one matching the route's TourId, or the first one when no id is given. It then works on a
 * DeepCopy of that record and builds map points grouped by content type. Each point's display name
 * comes from the loaded entities or from entities created during onboarding. OnNext marks the step
 * finished, syncs the copy and moves to the share page. Failures set the HTTP or image error
 * fields and clear their hidden flags.
 */
#nullable enable
using System.Net;
using Culture_Models.Models;
using Culture_Models.Models.CosmosDBModels;
using SolbeVan.Client.Handlers;
using SolbeVan.Client.Localization;
using SolbeVan.Client.Shared;
using static SolbeVan.Client.Handlers.SharedConstants;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Localization;
using Exception = System.Exception;

namespace SolbeVan.Client.Pages;

[Authorize]
[Route("/onboarding/visitors/details")]
[Route("/onboarding/visitors/details/{TourId}")]
public partial class OnboardingVisitorDetails
{
    [Inject]
    private IStringLocalizer<GeneralLocalization> Loc { get; set; } = null!;

    [Inject]
    private NavigationManager Navigation { get; set; } = null!;

    [Inject]
    private DataBaseHandler DataHandler { get; set; } = null!;

    private Language Language { get; set; }

    [Parameter]
    public string TourId { get; set; } = string.Empty;

    public bool HttpErrorHidden { get; set; } = true;
    private bool Processing { get; set; }
    private SyncRequestResponse HttpErrorResult { get; set; } = null!;

    public bool ImageErrorHidden { get; set; } = true;
    private ImageError ImageError { get; set; } = null!;

    /// <summary>
    /// Keyed by the ContentType enum name from ToString; each value holds the ItemLocation of every
    /// point of that type.
    /// </summary>
    public Dictionary<string, List<ItemLocation>> CurrentPoints { get; set; } = new();

    private VisitorOnboardingProgress? CurrentVisitorOnboardingProgress { get; set; }

    /// <summary>
    /// Reads and writes the entry for the current editing Language; the setter does nothing while
    /// the record or its Data is null, and the getter falls back to an empty string.
    /// </summary>
    private string TourName
    {
        get => CurrentVisitorOnboardingProgress?.Data?.NameLoc.Get(Language) ?? string.Empty;
        set => CurrentVisitorOnboardingProgress?.Data?.NameLoc.Set(Language, value);
    }

    private string TourDescription
    {
        get => CurrentVisitorOnboardingProgress?.Data?.DescLoc.Get(Language) ?? string.Empty;
        set => CurrentVisitorOnboardingProgress?.Data?.DescLoc.Set(Language, value);
    }

    private City CurrentCity { get; set; } = null!;

    public bool IsProcessingImg { get; set; }
    protected override async Task OnInitializedAsync()
    {
        // Language is set first so the localized getters have a language once rendering starts.
        Language = await DataHandler.GetPrefferedLanguage();
        var auth = await DataHandler.IsUserAuthenticated();
        if (auth)
        {
            // Load must finish before AllUserData, AllExperiences, AllSounds, AllBusinesses and
            // AllCities are read below.
            await DataHandler.Load(CosmosEntityType.Onboarding, CosmosEntityType.Experience,  
                CosmosEntityType.Business, CosmosEntityType.Outing, CosmosEntityType.Sound, CosmosEntityType.City);

            if (!string.IsNullOrEmpty(TourId))
            {
                var tourProgress = DataHandler.AllUserData.OfType<VisitorOnboardingProgress>().FirstOrDefault(t => t.Id == TourId);
                if (tourProgress != null)
                {
                    // Edits go to the copy returned by DeepCopy rather than the entry in
                    // AllUserData; a null Data is replaced with a new Outing so later steps can
                    // assume it exists.
                    CurrentVisitorOnboardingProgress = tourProgress.DeepCopy()!;
                    CurrentVisitorOnboardingProgress.Data ??= new Outing();
                }
                else
                {
                    // An id with no matching record shows a not-found error; closing it goes back
                    // to onboarding, and the return skips building points.
                    HttpErrorOccurred(new SyncRequestResponse(false, HttpStatusCode.NotFound, GeneralLocalization.IdNotFoundError),
                        () => Navigation.NavigateTo("onboarding"));
                    return;
                }
            }
            else
            {
                // With no id, the first progress record is taken; if none exists, the null check
                // below redirects to onboarding.
                var tourProgress = DataHandler.AllUserData.OfType<VisitorOnboardingProgress>().FirstOrDefault();
                if (tourProgress != null)
                {
                    CurrentVisitorOnboardingProgress = tourProgress.DeepCopy()!;
                    CurrentVisitorOnboardingProgress.Data ??= new Outing();
                }
            }

            if (CurrentVisitorOnboardingProgress?.Data == null)
            {
                Navigation.NavigateTo("onboarding");
                return;
            }

            // Copies of only the items that have a location, so setting LocationDisplayName below
            // works on the copies and not on the tour's OutingContent.
            var points = CurrentVisitorOnboardingProgress.Data.OutingContent.Where(c => c.ItemLocation != null).Select(c => c.DeepCopy()!).ToList();
            foreach (var item in points)
            {
                if (item.ItemLocation == null)
                {
                    continue;
                }
                var location = item.ItemLocation;
                // Each type looks in the loaded collection first, then in CreatedEntities, then
                // falls back to an empty string; names are always taken in English, whatever the
                // editing Language is.
                location.LocationDisplayName = item.Type switch
                {
                    ContentItem.ContentType.Experience => DataHandler
                            .AllExperiences.FirstOrDefault(e => e.Id == item.Id)
                            ?.NameLoc
                            .Get(Language.English)
                        ?? CurrentVisitorOnboardingProgress.CreatedEntities?.OfType<Experience>().FirstOrDefault(e => e.Id == item.Id)
                            ?.NameLoc
                            .Get(Language.English)
                        ?? "",
                    ContentItem.ContentType.Sound => DataHandler.AllSounds.FirstOrDefault(s => s.Id == item.Id)?.NameLoc.Get(Language.English)
                        ?? CurrentVisitorOnboardingProgress.CreatedEntities?.OfType<Sound>().FirstOrDefault(e => e.Id == item.Id)
                            ?.NameLoc
                            .Get(Language.English)
                        ?? "",
                    ContentItem.ContentType.BusinessLocation => DataHandler
                            .AllBusinesses
                            .FirstOrDefault(b => b.Id == item.Id)
                            ?.NameLoc.Get(Language.English)
                        ?? CurrentVisitorOnboardingProgress.CreatedEntities?.OfType<BusinessLocation>().FirstOrDefault(e => e.Id == item.Id)
                            ?.NameLoc
                            .Get(Language.English)
                        ?? "",
                    _ => "",
                };
            }
            
            // For example, two Sound items and one Experience give {"Sound": [loc1, loc2],
            // "Experience": [loc3]}.
            CurrentPoints = points.GroupBy(c => c.Type).ToDictionary(k => k.Key.ToString(), c => c.Select(x => x.ItemLocation!).ToList());

            if (!string.IsNullOrEmpty(CurrentVisitorOnboardingProgress.CityId))
            {
                // CurrentCity becomes null when no loaded city has this id.
                CurrentCity = DataHandler.AllCities.FirstOrDefault(c => c.Id == CurrentVisitorOnboardingProgress.CityId)!;
            }

            // Marks this page as step 3 of 4.
            CurrentVisitorOnboardingProgress.Progress = 3;
            CurrentVisitorOnboardingProgress.TotalCount = 4;
        }
    }

    private void OnClose()
    {
        Navigation.NavigateTo("/");
    }

    private void OnBack()
    {
        if (CurrentVisitorOnboardingProgress != null)
        {
            Navigation.NavigateTo($"onboarding/visitors/content/{CurrentVisitorOnboardingProgress.Id}");
        }
        else
        {
            Navigation.NavigateTo("onboarding");
        }
    }

    /// <summary>
    /// Processing is set for the length of the sync; on failure the page stays open with the error
    /// shown, and Progress remains 4 on the copy.
    /// </summary>
    private async void OnNext()
    {
        if (CurrentVisitorOnboardingProgress?.Data == null)
        {
            return;
        }

        Processing = true;

        CurrentVisitorOnboardingProgress.Progress = 4;
        var result = await DataHandler.SyncCosmosEntity(CurrentVisitorOnboardingProgress, false);
        if (!result.IsSuccess())
        {
            HttpErrorResult = result;
            HttpErrorHidden = false;
            Processing = false;
            StateHasChanged();
            return;
        }

        Processing = false;
        StateHasChanged();

        // Navigates with the Outing's Id from Data, not the progress record's Id.
        Navigation.NavigateTo("share-tour/" + CurrentVisitorOnboardingProgress.Data.Id);
    }

    private bool Saving { get; set; }

    /// <summary>
    /// The Saving flag drops calls made while a sync is still pending; it sends another deep copy
    /// and ignores the result.
    /// </summary>
    private async void AutoSave()
    {
        if (Saving || CurrentVisitorOnboardingProgress == null)
        {
            return;
        }
        Saving = true;

        await DataHandler.SyncCosmosEntity(CurrentVisitorOnboardingProgress.DeepCopy()!, false);
        
        Saving = false;
    }

    /// <summary>
    /// True once any language has a non-whitespace name; an empty NameLoc makes All return true, so
    /// the result is false.
    /// </summary>
    public bool ContinueEnabled()
    {
        if (CurrentVisitorOnboardingProgress?.Data == null)
        {
            return false;
        }

        return !CurrentVisitorOnboardingProgress.Data.NameLoc.All(n => string.IsNullOrWhiteSpace(n.Value));
    }

    /// <summary>
    /// The optional callback runs when the error is closed, as with the redirect for an unknown id.
    /// </summary>
    private void HttpErrorOccurred(SyncRequestResponse httpResponse, Action? onClose = null)
    {
        OnCloseHttp = onClose;
        HttpErrorResult = httpResponse;
        HttpErrorHidden = false;
        StateHasChanged();
    }

    private Action? OnCloseHttp { get; set; }
    /// <summary>
    /// Runs the stored callback once and then clears it, so a later error without a callback does
    /// not repeat the earlier action.
    /// </summary>
    private void OnCloseHttpError()
    {
        OnCloseHttp?.Invoke();
        OnCloseHttp = null;
        HttpErrorHidden = true;
    }
    
    private void ImageErrorOccurred(ImageError imageError)
    {
        ImageError = imageError;
        ImageErrorHidden = false;
        StateHasChanged();
    }

    /// <summary>
    /// Switching the language changes which entry TourName and TourDescription read and write;
    /// existing text in other languages is kept.
    /// </summary>
    private void ChangeEditingLanguage(Language language)
    {
        Language = language;
        StateHasChanged();
    }

    /// <summary>
    /// IsProcessingImg stays true for the length of the upload; failures reach ImageErrorOccurred
    /// or HttpErrorOccurred through the callbacks passed in.
    /// </summary>
    private async void UploadTourImage(InputFileChangeEventArgs e)
    {
        if (CurrentVisitorOnboardingProgress?.Data == null)
        {
            return;
        }
        IsProcessingImg = true;
        await DataHandler.UploadPrimaryImageGeneric(CurrentVisitorOnboardingProgress.Data, e.File, ImageUrls.ImageType.Square, ImageErrorOccurred,
            HttpErrorOccurred);
        IsProcessingImg = false;
        StateHasChanged();
    }
}
