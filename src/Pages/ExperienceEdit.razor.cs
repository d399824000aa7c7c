/*
 * Runs the Blazor page that creates or edits an experience, and lets admins change its anchors,
 * cities, categories and scene settings. It builds its markup by hand in BuildRenderTree, plus an
 * admin-only section in BuildDeveloperSection. OnInitializedAsync loads the data, then edits a
 * deep copy of the stored experience and keeps a JSON snapshot of the original. Every edit handler
 * calls CheckForChanges, which compares the copy with that snapshot and enables saving. City links
 * live on the city entities, so they are deep-copied and tracked as pending additions and
 * removals. SaveAndReturn writes them after the experience is synced. Users who are not admins
 * save into a moderation queue instead.
 */
using Culture_Models.Models;
using SolbeVan.Client.Handlers;
using SolbeVan.Client.Interfaces;
using SolbeVan.Client.Localization;
using SolbeVan.Client.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Culture_Models;
using static SolbeVan.Client.Handlers.SharedConstants;

namespace SolbeVan.Client.Pages;

/// <summary>
/// Serves the add, edit and outing-nested edit routes. A missing ExperienceId means a new
/// experience, and OutingId only changes where Back navigates.
/// </summary>
[Authorize]
[Route("/experienceadd")]
[Route("/experienceedit")]
[Route("/experienceedit/{ExperienceId}")]
[Route("/outingedit/{OutingId}/experienceedit/{ExperienceId}")]
public class ExperienceEdit : LayoutComponentBase, IEditPage
{
    [Inject]
    private IStringLocalizer<GeneralLocalization> Loc { get; set; } = null!;

    [Inject]
    private NavigationManager Navigation { get; set; } = null!;

    [Inject]
    private DataBaseHandler DataHandler { get; set; } = null!;

    /// <summary>
    /// True while the experience has never been synced. It picks the page title, hides the delete
    /// button, tells SyncCosmosEntity to create rather than update, and sends Back to the list
    /// page.
    /// </summary>
    private bool _newExperience;

    [Parameter]
    public string? ExperienceId { get; set; }

    [Parameter]
    public string? OutingId { get; set; }

    [Parameter]
    public RenderFragment? HeaderContent { get; set; }

    [Parameter]
    public RenderFragment? TailContent { get; set; }

    [Parameter]
    public Experience? Experience { get; set; }

    [Parameter]
    public EventCallback SaveEntity { get; set; }

    [Parameter]
    public EventCallback GarbageEntity { get; set; }

    /// <summary>
    /// The language used for the card, the delete popup name, category names and the SaveAs rename.
    /// It starts from the user's preferred language and is replaced by LanguageChanged.
    /// </summary>
    private Language Language { get; set; }

    private List<Anchor> Anchors { get; set; } = new List<Anchor>();

    private bool ShowAnchorSelection { get; set; } = false;
    /// <summary>
    /// Records which anchor list, live or dev, the shared anchor selection dialog adds to. It is
    /// set just before that dialog opens.
    /// </summary>
    private EditingFor AnchorListEditing { get; set; }



    /// <summary>
    /// Deep copies of the cities that currently list this experience. All city edits on the page
    /// change these copies, not the cities held by DataHandler.
    /// </summary>
    private List<City> CurrentCities { get; set; } = new List<City>();
    /// <summary>
    /// Pending city changes, keyed by city id, that SaveAndReturn sends through UpdateCities. A
    /// non-empty dictionary alone marks the page as edited.
    /// </summary>
    private Dictionary<string, City> AddedCities { get; set; } = new Dictionary<string, City>();
    private Dictionary<string, City> RemovedCities { get; set; } = new Dictionary<string, City>();
    /// <summary>
    /// Every city offered in the city selection dialog. AddCityComplete deep-copies an entry before
    /// changing it.
    /// </summary>
    private List<City> AllCities { get; set; } = new List<City>();
    private bool ShowCitySelection { get; set; } = false;
    private List<AdditionalContent> AdditionalContent { get; set; } = new List<AdditionalContent>();
    private bool ShowContentSelection { get; set; } = false;
    
    /// <summary>
    /// Holds the last failed response shown by the HttpError component. It stays unset until the
    /// first error, while HttpErrorHidden keeps the component hidden.
    /// </summary>
    private SharedConstants.SyncRequestResponse HttpErrorResult { get; set; } = null!;
    public bool HttpErrorHidden { get; set; } = true;


    private ImageError ImageError { get; set; } = null!;
    public bool ImageErrorHidden { get; set; } = true;


    /// <summary>
    /// Sequence numbers must stay fixed per source position for Blazor's diffing. That is why the
    /// two PageTitle branches use different numbers and the developer section uses its own range,
    /// 57 to 140.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (_newExperience)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, GeneralLocalization.ExperienceAdd)));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<PageTitle>(3);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(title => title.AddContent(5, GeneralLocalization.ExperienceEdit)));
            builder.CloseComponent();
        }

        // Experience stays null while loading, for unauthenticated users and after a failed id
        // lookup. In those cases only the loader and the dialogs below are rendered.
        if (Experience != null)
        {
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "mainView");

            // The mobile and desktop bars receive the same state and callbacks. Only the desktop
            // bar offers SaveAs. Save is enabled only after CheckForChanges has set HasEdited.
            builder.OpenComponent<MobileEditTopBar>(8);
            builder.AddAttribute(9, "IsProcessing", IsProcessing);
            builder.AddAttribute(10, "SaveButtonEnabled", HasEdited);
            builder.AddAttribute(11, "HideDeleteButton", _newExperience);
            builder.AddAttribute(12, "Back", EventCallback.Factory.Create(this, Back));
            builder.AddAttribute(13, "Save", EventCallback.Factory.Create(this, SaveAndReturn));
            builder.AddAttribute(14, "Remove", EventCallback.Factory.Create(this, ShowDeletePopup));
            builder.AddAttribute(15, "ForceDelete", Experience.IsGarbage);
            builder.CloseComponent();

            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "list-spacer viewVertical viewPage");

            builder.OpenComponent<DesktopEditBar>(19);
            builder.AddAttribute(20, "IsProcessing", IsProcessing);
            builder.AddAttribute(21, "SaveButtonEnabled", HasEdited);
            builder.AddAttribute(22, "HideDeleteButton", _newExperience);
            builder.AddAttribute(23, "Back", EventCallback.Factory.Create(this, Back));
            builder.AddAttribute(24, "Save", EventCallback.Factory.Create(this, SaveAndReturn));
            builder.AddAttribute(25, "SaveAs", EventCallback.Factory.Create(this, SaveAs));
            builder.AddAttribute(26, "Remove", EventCallback.Factory.Create(this, ShowDeletePopup));
            builder.AddAttribute(27, "ForceDelete", Experience.IsGarbage);
            builder.CloseComponent();

            builder.AddContent(29, HeaderContent);

            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "cardView");
            builder.OpenComponent<ExperienceCard>(33);
            builder.AddAttribute(34, "Experience", Experience);
            builder.AddAttribute(35, "ImageErrorOccurred", new Action<ImageError>(ImageErrorOccurred));
            builder.AddAttribute(36, "HttpErrorOccurred", new Action<SharedConstants.SyncRequestResponse, Action?>(HttpErrorOccurred));
            builder.AddAttribute(37, "Page", SharedConstants.PageType.ExperienceEdit);
            builder.AddAttribute(38, "Language", Language);
            builder.AddAttribute(39, "LanguageChanged", new Action<Language>(LanguageChanged));
            builder.AddAttribute(40, "ChangeCallback", EventCallback.Factory.Create(this, CheckForChanges));
            builder.CloseComponent();
            builder.CloseElement();

            // Quick-play experiences have no anchors, so the map and its singular or plural
            // heading are left out. The wrapping div is still rendered.
            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "class", "viewHorizontalReverseWrap");
            if (!Experience.QuickPlay)
            {
                builder.OpenElement(44, "div");
                builder.AddAttribute(45, "id", "locationsMapContainer");
                builder.AddAttribute(46, "class", "map-edit");
                builder.OpenElement(47, "h2");
                builder.AddAttribute(48, "class", "pageHeading");
                builder.AddContent(49, AnchorCount());
                builder.CloseElement();
                builder.OpenComponent<LocationsMap>(51);
                builder.AddAttribute(52, "Experience", Experience);
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.CloseElement();

            // The developer section is rendered only for users who meet the Admin policy. The
            // authentication state argument is ignored.
            builder.OpenComponent<AuthorizeView>(54);
            builder.AddAttribute(55, "Policy", "Admin");
            builder.AddAttribute(56, "Authorized", (RenderFragment<AuthenticationState>)(developer => BuildDeveloperSection));
            builder.CloseComponent();

            builder.AddContent(142, TailContent);
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.OpenComponent<Loader>(143);
            builder.CloseComponent();
        }

        // The error and delete dialogs are always rendered and toggled by their hidden flags, so
        // they can appear even when no experience loaded.
        builder.OpenComponent<HttpError>(144);
        builder.AddAttribute(145, "ErrorHidden", HttpErrorHidden);
        builder.AddAttribute(146, "HttpResponseMessage", HttpErrorResult);
        builder.AddAttribute(147, "CloseCallback", EventCallback.Factory.Create<MouseEventArgs>(this, OnCloseHttpError));
        builder.CloseComponent();

        builder.OpenComponent<ImageUploadError>(149);
        builder.AddAttribute(150, "ErrorHidden", ImageErrorHidden);
        builder.AddAttribute(151, "ImageError", ImageError);
        builder.AddAttribute(152, "CloseCallback", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ImageErrorHidden = true; }));
        builder.CloseComponent();

        // The popup shows the experience name in the current language. Confirming calls
        // SendToGarbage.
        builder.OpenComponent<DeletePopup>(154);
        builder.AddAttribute(155, "Hidden", DeletePopupHidden);
        builder.AddAttribute(156, "CloseCallback", EventCallback.Factory.Create(this, HideDeletePopup));
        builder.AddAttribute(157, "Delete", EventCallback.Factory.Create(this, SendToGarbage));
        builder.AddAttribute(158, "Name", Experience?.NameLoc.Get(Language));
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders the admin editors for the experience and, below them, whichever selection dialogs
    /// are currently open. Each editor reports back through a handler on this page that changes the
    /// experience copy or the city copies and then re-checks for edits.
    /// </summary>
    private void BuildDeveloperSection(RenderTreeBuilder builder)
    {
        if (Experience == null) return;

        builder.OpenElement(57, "div");
        builder.AddAttribute(58, "class", "verticalGroup tinyGap");
        builder.OpenElement(59, "h2");
        builder.AddAttribute(60, "class", "pageHeading");
        builder.AddContent(61, GeneralLocalization.Developer);
        builder.CloseElement();

        builder.OpenElement(63, "div");
        builder.AddAttribute(64, "class", "viewHorizontal");

        builder.OpenComponent<ActiveSettings>(65);
        builder.AddAttribute(66, "Activatable", Experience);
        builder.AddAttribute(67, "CheckForChanges", EventCallback.Factory.Create(this, CheckForChanges));
        builder.AddAttribute(68, "Editable", true);
        builder.CloseComponent();

        if (!Experience.QuickPlay)
        {
            // Live and dev anchors share one selection dialog. The add callbacks only set
            // AnchorListEditing and open it.
            builder.OpenComponent<ListCard<AnchorData>>(69);
            builder.AddAttribute(70, "Editable", true);
            builder.AddAttribute(71, "Header", GeneralLocalization.LiveAnchors);
            builder.AddAttribute(72, "Items", Experience.Anchors);
            builder.AddAttribute(73, "RemoveItemRequested", new Action<AnchorData>(RemoveLiveAnchor));
            builder.AddAttribute(74, "GetItemName", new Func<AnchorData, string>(GetAnchorName));
            builder.AddAttribute(75, "AddItemRequested", new Action(AddLiveAnchorRequested));
            builder.CloseComponent();

            builder.OpenComponent<ListCard<AnchorData>>(76);
            builder.AddAttribute(77, "Editable", true);
            builder.AddAttribute(78, "Header", GeneralLocalization.DevAnchors);
            builder.AddAttribute(79, "Items", Experience.DevAnchors);
            builder.AddAttribute(80, "RemoveItemRequested", new Action<AnchorData>(RemoveDevAnchor));
            builder.AddAttribute(81, "GetItemName", new Func<AnchorData, string>(GetAnchorName));
            builder.AddAttribute(82, "AddItemRequested", new Action(AddDevAnchorRequested));
            builder.CloseComponent();

            builder.OpenComponent<ListCard<City>>(83);
            builder.AddAttribute(84, "Editable", true);
            builder.AddAttribute(85, "Header", GeneralLocalization.Cities);
            // A fresh list is passed on each render, so when the page later swaps or removes
            // entries in CurrentCities, the list the card already holds is not changed.
            builder.AddAttribute(86, "Items", CurrentCities.ToList());
            builder.AddAttribute(87, "ShowFavorites", true);
            builder.AddAttribute(88, "GetIsFavorited", new Func<City, bool>(GetIsFavorite));
            builder.AddAttribute(89, "FavoriteItemRequested", new Action<City>(FavoriteItemRequested));
            builder.AddAttribute(90, "GetItemName", new Func<City, string>(GetCityName));
            builder.AddAttribute(91, "AddItemRequested", new Action(AddCityRequested));
            builder.AddAttribute(92, "RemoveItemRequested", new Action<City>(RemoveCity));
            builder.CloseComponent();
        }

        builder.OpenComponent<ListCard<string>>(93);
        builder.AddAttribute(94, "Editable", true);
        builder.AddAttribute(95, "Header", GeneralLocalization.Categories);
        builder.AddAttribute(96, "Items", Experience.Headings);
        builder.AddAttribute(97, "GetItemName", new Func<string, string>(GetHeadingName));
        builder.AddAttribute(98, "AddItemRequested", new Action(AddAdditionalContentRequested));
        builder.AddAttribute(99, "RemoveItemRequested", new Action<string>(RemoveAdditionalContentRequested));
        builder.CloseComponent();

        builder.OpenComponent<UnityExperienceSettings>(101);
        builder.AddAttribute(102, "Editable", true);
        builder.AddAttribute(103, "Header", GeneralLocalization.UnitySettings);
        builder.AddAttribute(104, "SceneKey", Experience.Key);
        builder.AddAttribute(105, "SceneName", Experience.SceneName);
        builder.AddAttribute(106, "EnterDistance", Experience.EnterArRange);
        builder.AddAttribute(107, "SceneKeyChanged", new Action<string>(SceneKeyChanged));
        builder.AddAttribute(108, "SceneNameChanged", new Action<string>(SceneNameChanged));
        builder.AddAttribute(109, "EnterDistanceChanged", new Action<float>(EnterDistanceChanged));
        builder.CloseComponent();

        builder.OpenComponent<TeamSelectionCard>(111);
        builder.AddAttribute(112, "Editable", true);
        builder.AddAttribute(113, "TeamId", Experience.Team);
        builder.AddAttribute(114, "TeamChanged", new Action<string?>(TeamChanged));
        builder.CloseComponent();

        builder.OpenComponent<QuickplaySettings>(116);
        builder.AddAttribute(117, "Experience", Experience);
        builder.AddAttribute(118, "Editable", true);
        builder.AddAttribute(119, "CheckForChanges", EventCallback.Factory.Create(this, QuickPlayChangesOccured));
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();

        // At most one add flow is normally active, but each flag is checked on its own, so more
        // than one dialog could render at once.
        if (ShowAnchorSelection)
        {
            builder.OpenComponent<CosmosEntitySelection<Anchor>>(120);
            builder.AddAttribute(121, "SelectableObjects", Anchors);
            // string.Contains(string) is an ordinal, case-sensitive match. Searching "paris" does
            // not match an anchor named "Paris".
            builder.AddAttribute(122, "Filter", new Func<List<Anchor>, string, List<Anchor>>((list, searchTerm) => list.Where(l => l.Name.Contains(searchTerm)).ToList()));
            builder.AddAttribute(123, "Header", GeneralLocalization.AnchorSelect);
            builder.AddAttribute(124, "GetName", new Func<Anchor, string>(anchor => anchor.Name));
            builder.AddAttribute(125, "Selected", new Action<Anchor>(AddAnchorComplete));
            builder.AddAttribute(126, "Canceled", new Action(AddAnchorCanceled));
            builder.CloseComponent();
        }

        if (ShowCitySelection)
        {
            builder.OpenComponent<CosmosEntitySelection<City>>(127);
            builder.AddAttribute(128, "SelectableObjects", AllCities);
            builder.AddAttribute(129, "Filter", new Func<List<City>, string, List<City>>((list, searchTerm) => list.Where(l => l.Name.Contains(searchTerm)).ToList()));
            builder.AddAttribute(130, "Header", GeneralLocalization.CitySelect);
            builder.AddAttribute(131, "GetName", new Func<City, string>(city => city.Name));
            builder.AddAttribute(132, "Selected", new Action<City>(AddCityComplete));
            builder.AddAttribute(133, "Canceled", new Action(AddCityCanceled));
            builder.CloseComponent();
        }

        // Offers only the heading-type additional content collected in OnInitializedAsync.
        // Selected items are stored in Experience.Headings by id.
        if (ShowContentSelection)
        {
            builder.OpenComponent<CosmosEntitySelection<AdditionalContent>>(134);
            builder.AddAttribute(135, "SelectableObjects", AdditionalContent);
            builder.AddAttribute(136, "Filter", new Func<List<AdditionalContent>, string, List<AdditionalContent>>((list, searchTerm) => list.Where(l => l.NameLoc.AnyContains(searchTerm)).ToList()));
            builder.AddAttribute(137, "Header", GeneralLocalization.CategorySelect);
            builder.AddAttribute(138, "GetName", new Func<AdditionalContent, string>(content => content.NameLoc.Get(Language)));
            builder.AddAttribute(139, "Selected", new Action<AdditionalContent>(AddAdditionalContent));
            builder.AddAttribute(140, "Canceled", new Action(AddContentCanceled));
            builder.CloseComponent();
        }
    }


    /// <summary>
    /// When an Experience is passed in as a parameter, the id lookup is skipped. The admin lists
    /// are still filled.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // Unauthenticated users get no data, so Experience stays null and the page keeps showing
        // the loader.
        if (!await DataHandler.IsUserAuthenticated()) return;

        Language = await DataHandler.GetPrefferedLanguage();

        // Loads every entity type the page reads, before the lookup and the admin lists use
        // DataHandler's collections.
        await DataHandler.Load(CosmosEntityType.Experience, CosmosEntityType.Anchor, CosmosEntityType.City, CosmosEntityType.AdditionalContent, CosmosEntityType.ModerationExperience);

        if (Experience == null)
        {
            if (string.IsNullOrEmpty(ExperienceId))
            {
                Experience = new Experience();
                DataHandler.RegisterCreator(Experience); // New and has not been sent to DB;
                _newExperience = true;
            }
            else
            {
                // The stored entity is never edited directly. Its JSON becomes the baseline for
                // CheckForChanges and a deep copy is what the page changes, so edits reach
                // DataHandler only when saved.
                var xp = await DataHandler.GetExperienceById(ExperienceId);
                if (xp is not null)
                {
                    _initialExperience = xp.ToJson();
                    Experience = xp.DeepCopy();
                }
                else
                {
                    // The experience stays null, so the loader remains behind the not-found error.
                    HttpErrorOccurred(new SharedConstants.SyncRequestResponse(false, HttpStatusCode.NotFound, GeneralLocalization.IdNotFoundError));
                    return;
                }
            }
        }

        // Admin-only lists feed the developer section. Non-admins keep the empty lists, and
        // GetAnchorName and GetHeadingName then fall back to raw ids.
        if (DataHandler.IsAdmin && Experience != null)
        {
            AdditionalContent = DataHandler.AllAdditionalContent.Where(a => a.Type == AdditionalContentType.Heading).ToList();
            Anchors = DataHandler.AllAnchors;

            AllCities = DataHandler.AllCities;
            // A city belongs to this experience when its Experiences list holds an item with the
            // experience's id. Each match is deep-copied so favourite toggles and unlinks stay
            // local until saved.
            CurrentCities = DataHandler.AllCities.Where(c => c.Experiences != null &&
                                                             c.Experiences.Any(e => e.Id == Experience.Id)).Select(c => c.DeepCopy()).ToList();
            RemovedCities = new Dictionary<string, City>();
            AddedCities = new Dictionary<string, City>();
        }
    }


    /// <summary>
    /// More than one live anchor gives the plural heading. Two anchors show Locations, while one or
    /// none show Location.
    /// </summary>
    private string AnchorCount()
    {
        return (Experience?.Anchors.Count ?? 0) > 1 ? GeneralLocalization.Locations : GeneralLocalization.Location;
    }

    /// <summary>
    /// Saving takes one of three paths: a moderated entity is saved by the parent through
    /// SaveEntity, a non-admin creates a moderated copy, and an admin syncs the experience and then
    /// its city links. This method is async void, so callers such as SaveAs continue before the
    /// save finishes.
    /// </summary>
    public async void SaveAndReturn()
    {
        if (Experience == null) return;

        IsProcessing = true;

        // The moderated path leaves navigation to the parent and does not touch city changes.
        if (!string.IsNullOrEmpty(ModeratedId)) // Editing a mod entity
        {
            await SaveEntity.InvokeAsync();
            IsProcessing = false;
            StateHasChanged();
            return;
        }
        

        // CreateCopyInModQueue clears IsProcessing itself and navigates away on success.
        if (!DataHandler.IsAdmin)
        {
            CreateCopyInModQueue();
            return;
        }

        // A deep copy is sent, so the page's own object is not handed to the data handler.
        var response = await DataHandler.SyncCosmosEntity(Experience.DeepCopy(), _newExperience);

        if (!response.IsSuccess())
        {
            HttpErrorResult = response;
            HttpErrorHidden = false;
            IsProcessing = false;
            StateHasChanged();
            return;
        }


        // Cleared before the city update, so if the city update fails, a second save updates the
        // now existing experience instead of creating it again.
        _newExperience = false;

        if (DataHandler.IsAdmin)
        {
            // Added and removed cities go out in one call as deep copies. The page's pending
            // copies are cleared only after success, so a failed call keeps them for a retry.
            var cityResponse = await DataHandler.UpdateCities(AddedCities.Values.Concat(RemovedCities.Values).Select(c => c.DeepCopy()));

            if (!cityResponse.IsSuccess())
            {
                HttpErrorResult = cityResponse;
                HttpErrorHidden = false;
                IsProcessing = false;
                StateHasChanged();
                return;
            }
            AddedCities.Clear();
            RemovedCities.Clear();
        }


        IsProcessing = false;
        StateHasChanged();

        Back();
    }

    /// <summary>
    /// Set when the page edits an entity from the moderation queue. It then changes what save,
    /// delete and Back do, and CreateCopyInModQueue fills it before navigating.
    /// </summary>
    [Parameter]
    public string? ModeratedId { get; set; }


    /// <summary>
    /// Moderated edits go back to the moderation list and unsaved new experiences to the experience
    /// list. Existing ones go to their view page, or to the outing they were opened from when
    /// OutingId is set.
    /// </summary>
    public void Back()
    {
        if (!string.IsNullOrEmpty(ModeratedId))
        {
            Navigation.NavigateTo("moderated");
            return;
        }

        if (_newExperience || Experience == null)
        {
            Navigation.NavigateTo("experiences");
        }
        else
        {

            if (string.IsNullOrEmpty(OutingId))
            {
                Navigation.NavigateTo($"experienceview/{Experience.Id}");
            }
            else
            {
                Navigation.NavigateTo($"outingedit/{OutingId}");
            }
            
        }
    }

    /// <summary>
    /// Falls back to the stored anchor id when the anchor is not in the loaded list, for example
    /// when that list was never filled.
    /// </summary>
    private string GetAnchorName(AnchorData anchor)
    {
        return Anchors.FirstOrDefault(a => a.Id == anchor.AnchorId)?.Name ?? anchor.AnchorId;
    }

    /// <summary>
    /// The AnchorData comes from the list card, so removal finds the entry in the experience's own
    /// list.
    /// </summary>
    private void RemoveLiveAnchor(AnchorData anchor)
    {
        if (Experience == null) return;

        Experience.Anchors.Remove(anchor);
        CheckForChanges();
    }

    private void RemoveDevAnchor(AnchorData anchor)
    {
        if (Experience == null) return;

        Experience.DevAnchors.Remove(anchor);
        CheckForChanges();
    }

    /// <summary>
    /// These only choose the target list and open the dialog. The anchor is added in
    /// AddAnchorComplete.
    /// </summary>
    private void AddLiveAnchorRequested()
    {
        AnchorListEditing = EditingFor.Live;
        ShowAnchorSelection = true;
        StateHasChanged();
    }

    private void AddDevAnchorRequested()
    {
        AnchorListEditing = EditingFor.Dev;
        ShowAnchorSelection = true;
        StateHasChanged();
    }

    /// <summary>
    /// The new entry copies the anchor's id and GPS data. When the anchor is already in the target
    /// list, the method returns early, so nothing is added and the dialog stays open without a
    /// re-render.
    /// </summary>
    private void AddAnchorComplete(Anchor anchor)
    {
        if (Experience == null) return;

        var anchorData = new AnchorData
        {
            AnchorId = anchor.Id,
            GpsData = anchor.GpsData
        };
        switch (AnchorListEditing)
        {
            case EditingFor.Dev:
                if (Experience.DevAnchors.Any(e => e.AnchorId == anchor.Id)) return;
                Experience.DevAnchors.Add(anchorData);
                break;
            case EditingFor.Live:
                if (Experience.Anchors.Any(e => e.AnchorId == anchor.Id)) return;
                Experience.Anchors.Add(anchorData);
                break;
            default:
                // Reached only if AnchorListEditing holds a value other than Live or Dev.
                throw new ArgumentOutOfRangeException();
        }

        ShowAnchorSelection = false;
        CheckForChanges();
    }

    private void AddAnchorCanceled()
    {
        ShowAnchorSelection = false;
        StateHasChanged();
    }

    /// <summary>
    /// Headings are stored as ids. The name comes from the loaded heading content, or the id itself
    /// when no match exists.
    /// </summary>
    private string GetHeadingName(string headingId)
    {
        return AdditionalContent.FirstOrDefault(h => h.Id == headingId)?.Name ?? headingId;
    }

    private string GetCityName(City city)
    {
        return city.Name;
    }

    /// <summary>
    /// Links a picked city to this experience on a page-local copy, marks it as pending, and closes
    /// the dialog.
    /// </summary>
    private void AddCityComplete(City city)
    {
        // Cities already linked on this page are ignored, and the selection stays open. The shared
        // city still lists the experience after it was unlinked here, so the page's list decides.
        if (Experience == null || CurrentCities.Any(c => c.Id == city.Id)) return;

        // A city unlinked earlier in this session is taken back out of RemovedCities, so it is no
        // longer sent as removed. Its copy is reused instead of a new copy of the shared city.
        if (!RemovedCities.Remove(city.Id, out var newCity))
        {
            newCity = city.DeepCopy();
        }

        // The experience is always relinked as not featured, even if it was featured before an
        // unlink in this session.
        newCity.Experiences ??= new List<CityItem>();
        newCity.Experiences.Add(new CityItem
        {
            Id = Experience.Id,
            IsFeatured = false
        });

        CurrentCities.Add(newCity);
        // The indexer is used because a city added or featured earlier in this session and then
        // unlinked is still pending here.
        AddedCities[newCity.Id] = newCity;

        ShowCitySelection = false;
        CheckForChanges();
    }

    private void AddCityCanceled()
    {
        ShowCitySelection = false;
        StateHasChanged();
    }

    private void AddCityRequested()
    {
        ShowCitySelection = true;
        StateHasChanged();
    }
    
    private void AddAdditionalContentRequested()
    {
        ShowContentSelection = true;
        StateHasChanged();
    }

    private void RemoveAdditionalContentRequested(string headingId)
    {
        if (Experience == null) return;

        Experience.Headings.Remove(headingId);
        CheckForChanges();
    }

    /// <summary>
    /// Only cities whose copy lists this experience are unlinked. The copy loses its item, leaves
    /// the visible list and is queued in RemovedCities, so UpdateCities writes the shorter list.
    /// </summary>
    private void RemoveCity(City city)
    {
        if (Experience == null || city.Experiences == null) return;

        var cityItem = city.Experiences.FirstOrDefault(e => e.Id == Experience.Id);
        if (cityItem == null) return;

        city.Experiences.Remove(cityItem);
        CurrentCities.Remove(city);
        // The indexer lets the same city be queued again after an earlier add or favourite toggle
        // in this session. In that case the same object may also still be in AddedCities.
        RemovedCities[city.Id] = city;

        CheckForChanges();
    }

    /// <summary>
    /// Duplicate heading ids are ignored. The dialog then stays open and nothing re-renders.
    /// </summary>
    private void AddAdditionalContent(AdditionalContent content)
    {
        if (Experience == null || Experience.Headings.Any(h => h == content.Id)) return;

        Experience.Headings.Add(content.Id);
        ShowContentSelection = false;
        CheckForChanges();
    }

    private void AddContentCanceled()
    {
        ShowContentSelection = false;
        StateHasChanged();
    }

    /// <summary>
    /// A city without an Experiences list, or with no item for this experience, counts as not
    /// featured.
    /// </summary>
    private bool GetIsFavorite(City city)
    {
        return city.Experiences?.FirstOrDefault(c => c.Id == Experience?.Id)?.IsFeatured ?? false;
    }

    /// <summary>
    /// Toggles whether this experience is featured in a city. The first toggle of a city in this
    /// session deep-copies it, queues it in AddedCities and swaps the copy into CurrentCities at
    /// the same index, so the card shows the copy's flag. Later toggles reuse that queued copy.
    /// </summary>
    private void FavoriteItemRequested(City city)
    {
        if (Experience == null) return;

        if (!AddedCities.TryGetValue(city.Id, out var newCity))
        {
            newCity = city.DeepCopy();
            
            AddedCities.Add(newCity.Id, newCity);

            // The card passes an object from a list built from CurrentCities, so IndexOf normally
            // finds it. A negative index just leaves the list unchanged.
            int index = CurrentCities.IndexOf(city);
            if (index >= 0)
            {
                CurrentCities[index] = newCity;
            }
        }

        // Without an item for this experience there is nothing to toggle, but the copy stays
        // queued and marks the page as edited.
        var cityItem = newCity.Experiences?.FirstOrDefault(c => c.Id == Experience.Id);
        if (cityItem == null) return;

        cityItem.IsFeatured = !cityItem.IsFeatured;
        CheckForChanges();
    }

    private bool IsProcessing
    {
        get;
        set;
    }

    /// <summary>
    /// This and HttpErrorOccurred are plain Action callbacks from the card, so they call
    /// StateHasChanged themselves to show the dialog.
    /// </summary>
    private void ImageErrorOccurred(ImageError imageError)
    {
        ImageError = imageError;
        ImageErrorHidden = false;
        StateHasChanged();
    }

    /// <summary>
    /// The optional onClose runs once, when the user dismisses this error, and is then cleared so a
    /// later error does not repeat it.
    /// </summary>
    private void HttpErrorOccurred(SharedConstants.SyncRequestResponse httpResponse, Action? onClose = null)
    {
        OnCloseHttp = onClose;
        HttpErrorResult = httpResponse;
        HttpErrorHidden = false;
        StateHasChanged();
    }

    private Action? OnCloseHttp { get; set; }

    /// <summary>
    /// This runs through an EventCallback created with this component as receiver, so Blazor
    /// re-renders after it without an explicit StateHasChanged. The same holds for the delete popup
    /// handlers.
    /// </summary>
    private void OnCloseHttpError()
    {
        OnCloseHttp?.Invoke();
        OnCloseHttp = null;
        HttpErrorHidden = true;
    }

    /// <summary>
    /// Turning quick play on removes all live and dev anchors and unlinks every current city.
    /// Turning it off changes nothing but the edit check.
    /// </summary>
    public void QuickPlayChangesOccured()
    {
        if (Experience == null) return;
        if (Experience.QuickPlay)
        {
            if (Experience.DevAnchors.Count > 0) Experience.DevAnchors.Clear();
            if (Experience.Anchors.Count > 0) Experience.Anchors.Clear();

            // The loop walks backwards because RemoveCity deletes from CurrentCities. With three
            // cities it visits indices 2, 1 and 0 without skipping one shifted by a removal.
            for (var i = CurrentCities.Count - 1; i >= 0; i--)
            {
                var city = CurrentCities[i];
                RemoveCity(city);
            }
        }
        CheckForChanges();
    }

    /// <summary>
    /// JSON of the stored experience, taken when it was loaded by id. For a new experience it stays
    /// empty, so the first CheckForChanges counts the new entity as edited.
    /// </summary>
    private string _initialExperience = string.Empty;
    public void CheckForChanges()
    {
        if (Experience == null) return;

        var exp = Experience.ToJson();
        // Undoing a field edit so the JSON matches again clears HasEdited. Any pending city change
        // keeps it set, including one that was made and then reversed.
        HasEdited = _initialExperience != exp || AddedCities.Count != 0 || RemovedCities.Count != 0;
        StateHasChanged();
    }


    /// <summary>
    /// Drives the save buttons in both edit bars.
    /// </summary>
    private bool HasEdited { get; set; } = false;
    private bool DeletePopupHidden { get; set; } = true;

    private void ShowDeletePopup()
    {
        DeletePopupHidden = false;
    }

    private void HideDeletePopup()
    {
        DeletePopupHidden = true;
    }

    private void LanguageChanged(Language language)
    {
        Language = language;
        StateHasChanged();
    }

    private void SceneKeyChanged(string key)
    {
        if (Experience == null) return;
        Experience.Key = key;

        CheckForChanges();
    }

    private void SceneNameChanged(string name)
    {
        if (Experience == null) return;
        Experience.SceneName = name;

        CheckForChanges();
    }

    private void EnterDistanceChanged(float distance)
    {
        if (Experience == null) return;
        Experience.EnterArRange = distance;

        CheckForChanges();
    }

    private void TeamChanged(string? id)
    {
        if (Experience == null) return;
        Experience.Team = id ?? "";

        CheckForChanges();
    }


    /// <summary>
    /// A regular entity is sent to garbage here and the page returns to the experience list. For a
    /// moderated entity, the parent handles it through GarbageEntity.
    /// </summary>
    public async void SendToGarbage()
    {
        if (Experience == null) return;

        if (string.IsNullOrEmpty(ModeratedId)) // Not garbaging for a moderated entity
        {
            var response = await DataHandler.GarbageCosmosEntity(Experience);
            if (!response.IsSuccess())
            {
                // The popup is closed first so the error dialog is not hidden behind it.
                HideDeletePopup();
                HttpErrorResult = response;
                HttpErrorHidden = false;
                StateHasChanged();
                return;
            }

            Navigation.NavigateTo("experiences");
        }
        else
        {
            await GarbageEntity.InvokeAsync();
        }

        
    }


    /// <summary>
    /// Turns the edited experience into a new, inactive copy and saves it through the normal save
    /// path.
    /// </summary>
    private void SaveAs()
    {
        if (Experience == null) return;

        // A fresh id makes the save produce a separate entity. Pending city changes and
        // CurrentCities still carry the old id.
        Experience.Id = Guid.NewGuid().ToString();
        var originalName = Experience.NameLoc.Get(Language);
        // Every language entry gets the current language's name plus a duplicate marker and
        // today's short date in the current culture. Names in other languages are therefore
        // replaced, not suffixed.
        foreach (var lang in Experience.NameLoc.Keys)
        {
            Experience.NameLoc[lang] = originalName + $"[{GeneralLocalization.Duplicated} {DateTime.Today:d}]";
        }

        Experience.IsActive = false;


        // SaveAndReturn is async void, so this returns before the save completes.
        SaveAndReturn();
    }


    /// <summary>
    /// Stores a deep copy of the edit in the moderation queue and then opens that moderated entity
    /// in its own edit page. The experience itself and pending city changes are not saved here.
    /// </summary>
    private async void CreateCopyInModQueue()
    {
        if (Experience == null) return;
        IsProcessing = true;


        var response = await DataHandler.MakeModeratedCopy(Experience.DeepCopy());

        if (!response.IsSuccess())
        {
            HttpErrorResult = response;
            HttpErrorHidden = false;
            IsProcessing = false;
            StateHasChanged();
            return;
        }

        // The returned moderated entity's id both marks this page as moderated and builds the
        // route that is opened next.
        ModeratedId = response.ModeratedEntity.Id;
        IsProcessing = false;
        StateHasChanged();

        Navigation.NavigateTo("moderatededit/" + ModeratedId);
    }
}
