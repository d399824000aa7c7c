/*
 * A Blazor page component, with its render tree written by hand, that creates or edits an outing
 * and attaches experiences and sounds to it. Admin users can also manage the outing's linked
 * cities, its categories, its team and its active settings. OnInitializedAsync loads the handler's
 * data and then either builds a new Outing or works on a deep copy of a stored one, keeping a JSON
 * snapshot of the stored one. Every edit changes Outing or the pending city dictionaries and then
 * calls CheckForChanges, which sets HasEdited and so enables saving. SaveAndReturn hands a
 * moderated edit to the parent, sends a non-admin's edit to the moderation queue, or syncs the
 * outing and then its cities for an admin; errors appear in popups rendered below the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Culture_Models.Models;
using System.Net;
using Culture_Models.Interfaces;
using System.Text.Json;
using SolbeVan.Client.Handlers;
using static SolbeVan.Client.Handlers.SharedConstants;
using SolbeVan.Client.Localization;
using SolbeVan.Client.Interfaces;
using SolbeVan.Client.Shared;

namespace SolbeVan.Client.Pages
{
    /// <summary>
    /// Only "/outingedit/{OutingId}" fills OutingId. On the other two routes OnInitializedAsync
    /// creates a new outing, unless a parent has already supplied the Outing parameter.
    /// </summary>
    [Authorize]
    [Route("/outingadd")]
    [Route("/outingedit")]
    [Route("/outingedit/{OutingId}")]
    public class OutingEdit: LayoutComponentBase, IEditPage
    {
        System.IDisposable? _navigationRegistration;
        /// <summary>
        /// True while the outing has never been saved. It is passed as the create flag to
        /// SyncCosmosEntity, hides the delete buttons and sends Back to the outing list. A
        /// successful sync sets it back to false.
        /// </summary>
        bool _newOuting = false;
        /// <summary>
        /// Resolved entities for the ids in Outing.OutingContent, used only to render cards.
        /// Selecting, removing and initial loading keep them in step with OutingContent.
        /// </summary>
        List<Experience> _experiences= new List<Experience>();
        List<Sound> _sounds = new List<Sound>();
        /// <summary>
        /// JSON snapshot that CheckForChanges compares against. It is taken only when an outing is
        /// loaded by id. For a new outing, or one passed in as a parameter, it stays empty, so the
        /// first CheckForChanges call reports an edit.
        /// </summary>
        string? _initialOuting = "";

        /// <summary>
        /// Route id of the outing to load. It is also embedded in the navigation paths of the
        /// experience and sound cards.
        /// </summary>
        [Parameter]
        public string? OutingId { get; set; }
        Language Language { get; set; }

        /// <summary>
        /// When a parent supplies this, loading by id is skipped and the given instance is edited
        /// directly, with no deep copy and no JSON snapshot.
        /// </summary>
        [Parameter]
        public Outing? Outing { get; set; }

        [Parameter]
        public RenderFragment? HeaderContent { get; set; }

        [Parameter]
        public RenderFragment? TailContent { get; set; }

        /// <summary>
        /// When set, saving and deleting are delegated to the parent through SaveEntity and
        /// GarbageEntity, and Back returns to the moderated list.
        /// </summary>
        [Parameter]
        public string? ModeratedId { get; set; }

        [Parameter]
        public EventCallback SaveEntity { get; set; }

        [Parameter]
        public EventCallback GarbageEntity { get; set; }

        /// <summary>
        /// Toggles the admin city selection dialog. AddCityRequested opens it, and AddCityComplete
        /// or AddCityClose closes it.
        /// </summary>
        bool ShowCitySelection { get; set; }
        bool ShowContentSelection { get; set; }
        /// <summary>
        /// Deep copies of the cities linked to this outing, shown in the admin city card. Add,
        /// remove and favorite operations replace or change these copies, never the handler's own
        /// city objects.
        /// </summary>
        List<City> CurrentCities { get; set; } = new List<City>();
        /// <summary>
        /// Cities to send in UpdateCities, keyed by id. A city lands here when it is newly linked
        /// or when its featured flag is toggled. Using the id as key keeps each city pending once,
        /// however often it is edited.
        /// </summary>
        Dictionary<string, City> AddedCities { get; set; } = new Dictionary<string, City>();
        /// <summary>
        /// Cities whose link to this outing was removed on this page, keyed by id. AddCityComplete
        /// takes an instance back from here when the city is re-added, so the link is restored on
        /// the same object.
        /// </summary>
        Dictionary<string, City> RemovedCities { get; set; } = new Dictionary<string, City>();
        List<City> AllCities { get; set; } = new List<City>();
        /// <summary>
        /// Every category, used both as the admin selection list and by GetHeadingName to turn
        /// heading ids into names. It stays empty for non-admins.
        /// </summary>
        List<AdditionalContent> AdditionalContent { get; set; } = new List<AdditionalContent>();
        public bool HttpErrorHidden { get; set; } = true;
        public bool ImageErrorHidden { get; set; } = true;
        /// <summary>
        /// Response shown by the HttpError popup. Save, delete, moderation and load failures all
        /// set it.
        /// </summary>
        SyncRequestResponse HttpErrorResult { get; set; }
        ImageError ImageError {get;set;}
        public bool DeletePopupHidden { get; set; } = true;

        [Inject]
        private IStringLocalizer<GeneralLocalization> Loc { get; set; } = null!;
        [Inject]
        private NavigationManager Navigation { get; set; } = null!;

        [Inject]
        private DataBaseHandler DataHandler { get; set; } = null!;

        /// <summary>
        /// Sequence numbers are fixed per source position so the renderer's diff matches frames
        /// between renders; inserting content needs fresh numbers. The HttpError, ImageUploadError
        /// and DeletePopup components sit outside the Outing check, so a load error can be shown
        /// while the Loader is displayed.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder => titleBuilder.AddContent(2, GeneralLocalization.OutingEdit)));
            builder.CloseComponent();
            // Outing stays null while loading, when the user is not authenticated, and when the id
            // was not found; in all three cases only the Loader and the popups render.
            if (Outing != null)
            {
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "mainView");
                // Mobile and desktop bars get the same state, but only the desktop bar offers
                // SaveAs. The save button is enabled only after CheckForChanges has set HasEdited.
                builder.OpenComponent<MobileEditTopBar>(5);
                builder.AddAttribute(6, "IsProcessing", IsProcessing);
                builder.AddAttribute(7, "SaveButtonEnabled", HasEdited);
                builder.AddAttribute(8, "HideDeleteButton", _newOuting);
                builder.AddAttribute(9, "Back", EventCallback.Factory.Create(this, Back));
                builder.AddAttribute(10, "Save", EventCallback.Factory.Create(this, SaveAndReturn));
                builder.AddAttribute(11, "Remove", EventCallback.Factory.Create(this, ShowDeletePopup));
                builder.AddAttribute(12, "ForceDelete", Outing.IsGarbage);
                builder.CloseComponent();
                builder.AddMarkupContent(13, "\n        ");
                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "class", "list-spacer viewVertical viewPage");
                builder.OpenComponent<DesktopEditBar>(16);
                builder.AddAttribute(17, "IsProcessing", IsProcessing);
                builder.AddAttribute(18, "SaveButtonEnabled", HasEdited);
                builder.AddAttribute(19, "HideDeleteButton", _newOuting);
                builder.AddAttribute(20, "Back", EventCallback.Factory.Create(this, Back));
                builder.AddAttribute(21, "Save", EventCallback.Factory.Create(this, SaveAndReturn));
                builder.AddAttribute(22, "SaveAs", EventCallback.Factory.Create(this, SaveAs));
                builder.AddAttribute(23, "Remove", EventCallback.Factory.Create(this, ShowDeletePopup));
                builder.AddAttribute(24, "ForceDelete", Outing.IsGarbage);
                builder.CloseComponent();
                builder.AddMarkupContent(25, "\n            ");
                builder.AddContent(26, HeaderContent);
                builder.AddMarkupContent(27, "\n            ");
                builder.OpenElement(28, "div");
                builder.AddAttribute(29, "class", "cardView");
                // OutingCard edits Outing in place. It reports edits through ChangeCallback, which
                // runs CheckForChanges, and reports language switches through OnLanguageChanged,
                // which re-renders all cards in the new language.
                builder.OpenComponent<OutingCard>(30);
                builder.AddAttribute(31, "Outing", Outing);
                builder.AddAttribute(32, "Language", Language);
                builder.AddAttribute(33, "ImageErrorOccurred", new Action<ImageError>(ImageErrorOccurred));
                builder.AddAttribute(34, "HttpErrorOccurred", new Action<SharedConstants.UrlRequestResponse, Action>(HttpErrorOccurred));
                builder.AddAttribute(35, "Page", SharedConstants.PageType.OutingEdit);
                builder.AddAttribute(36, "ChangeCallback", EventCallback.Factory.Create(this, CheckForChanges));
                builder.AddAttribute(37, "OnLanguageChanged", new Action<Language>(OnLanguageChanged));
                builder.CloseComponent();
                builder.CloseElement();
                builder.AddMarkupContent(38, "\n            ");
                builder.OpenElement(39, "div");
                builder.AddAttribute(40, "class", "viewVertical");
                builder.OpenElement(41, "div");
                builder.AddAttribute(42, "class", "pageHeading");
                builder.AddContent(43, GeneralLocalization.InThisOuting);
                builder.CloseElement();
                builder.AddMarkupContent(44, "\n                ");
                builder.OpenElement(45, "div");
                builder.AddAttribute(46, "class", "grouping");
                builder.OpenElement(47, "div");
                builder.AddAttribute(48, "class", "groupingHeader");
                builder.OpenElement(49, "div");
                builder.AddAttribute(50, "class", "subheading");
                builder.AddContent(51, GeneralLocalization.Experiences);
                builder.CloseElement();
                builder.AddMarkupContent(52, "\n                        ");
                builder.OpenElement(53, "button");
                builder.AddAttribute(54, "class", "button regular primary");
                builder.AddAttribute(55, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddExperience));
                builder.AddContent(56, GeneralLocalization.ExperienceAdd);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(57, "\n                    ");
                builder.OpenElement(58, "div");
                builder.AddAttribute(59, "class", "subList");
                builder.OpenElement(60, "div");
                builder.AddAttribute(61, "class", "content-list list");
                // One card per resolved experience. A content item whose experience could not be
                // found at load time has no card here, although it stays in OutingContent.
                foreach (var experience in _experiences)
                {
                    // Nests the experience editor under this outing's route so the child page can
                    // find its parent outing.
                    var navigationPath = $"/outingedit/{OutingId}/experienceedit/{experience.Id}";
                    builder.OpenComponent<ExperienceCard>(62);
                    builder.AddAttribute(63, "Experience", experience);
                    builder.AddAttribute(64, "Page", SharedConstants.PageType.OutingEdit);
                    builder.AddAttribute(65, "Language", Language);
                    // Cards report removal by content id. RemoveFromOuting then drops the entry
                    // from both the card list and OutingContent.
                    builder.AddAttribute(66, "RemoveFromOuting", new Action<string>(RemoveFromOuting));
                    builder.AddAttribute(67, "NavigationOnClicked", navigationPath);
                    builder.CloseComponent();
                }
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                if (ShowExperienceSelection)
                {
                    builder.OpenComponent<CosmosEntitySelection<Experience>>(68);
                    builder.AddAttribute(69, "Header", GeneralLocalization.ExperienceSelect);
                    // Offers every cached experience whose id does not already appear in
                    // OutingContent. The list is recomputed on each render, so an experience just
                    // selected drops out of the choices.
                    builder.AddAttribute(70, "SelectableObjects", DataHandler.AllExperiences.Where(e => Outing.OutingContent.All(c => c.Id != e.Id)).ToList());
                    builder.AddAttribute(71, "Selected", new Action<Experience>(SelectedExperience));
                    builder.AddAttribute(72, "Canceled", new Action(CanceledExperienceSelection));
                    builder.AddAttribute(73, "Filter", new Func<List<Experience>, string, List<Experience>>(FilterExperiences));
                    // Dialog rows show the experience name in the page's current language.
                    builder.AddAttribute(74, "GetName", new Func<Experience, string>(experience => LanguageExtensions.Get(experience.NameLoc, Language)));
                    builder.CloseComponent();
                }
                builder.OpenElement(75, "div");
                builder.AddAttribute(76, "class", "grouping");
                builder.OpenElement(77, "div");
                builder.AddAttribute(78, "class", "groupingHeader");
                builder.OpenElement(79, "div");
                builder.AddAttribute(80, "class", "subheading");
                builder.AddContent(81, GeneralLocalization.Sounds);
                builder.CloseElement();
                builder.AddMarkupContent(82, "\n                        ");
                builder.OpenElement(83, "button");
                builder.AddAttribute(84, "class", "button regular primary");
                builder.AddAttribute(85, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddSound));
                builder.AddContent(86, GeneralLocalization.SoundAdd);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(87, "\n                    ");
                builder.OpenElement(88, "div");
                builder.AddAttribute(89, "class", "subList");
                builder.OpenElement(90, "div");
                builder.AddAttribute(91, "class", "content-list list");
                foreach (var sound in _sounds)
                {
                    // Same nesting as the experience path, using the sound's id and the sound
                    // editor route.
                    var navigationPath = $"/outingedit/{OutingId}/soundedit/{sound.Id}";
                    builder.OpenComponent<SoundCard>(92);
                    builder.AddAttribute(93, "Sound", sound);
                    builder.AddAttribute(94, "Page", SharedConstants.PageType.OutingEdit);
                    builder.AddAttribute(95, "Language", Language);
                    builder.AddAttribute(96, "RemoveFromOuting", new Action<string>(RemoveFromOuting));
                    builder.AddAttribute(97, "NavigationOnClicked", navigationPath);
                    builder.CloseComponent();
                }
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                if (ShowSoundSelection)
                {
                    builder.OpenComponent<CosmosEntitySelection<Sound>>(98);
                    builder.AddAttribute(99, "Header", GeneralLocalization.SoundSelect);
                    // Same exclusion as for experiences: sounds already referenced by id in
                    // OutingContent are not offered.
                    builder.AddAttribute(100, "SelectableObjects", DataHandler.AllSounds.Where(e => Outing.OutingContent.All(c => c.Id != e.Id)).ToList());
                    builder.AddAttribute(101, "Selected", new Action<Sound>(SelectedSound));
                    builder.AddAttribute(102, "Canceled", new Action(CanceledSoundSelection));
                    builder.AddAttribute(103, "Filter", new Func<List<Sound>, string, List<Sound>>(FilterSounds));
                    builder.AddAttribute(104, "GetName", new Func<Sound, string>(sound => LanguageExtensions.Get(sound.NameLoc, Language)));
                    builder.CloseComponent();
                }
                builder.CloseElement();
                builder.AddMarkupContent(105, "\n            ");
                // The whole developer section renders only for users who satisfy the "Admin"
                // policy. Every city, category and team callback below is therefore reached only
                // by admins.
                builder.OpenComponent<AuthorizeView>(106);
                builder.AddAttribute(107, "Policy", "Admin");
                builder.AddAttribute(108, "Authorized", (RenderFragment<AuthenticationState>)(developer => adminBuilder =>
                {
                    adminBuilder.OpenElement(109, "div");
                    adminBuilder.AddAttribute(110, "class", "verticalGroup tinyGap");
                    adminBuilder.OpenElement(111, "div");
                    adminBuilder.AddAttribute(112, "class", "pageHeading");
                    adminBuilder.AddContent(113, GeneralLocalization.Developer);
                    adminBuilder.CloseElement();
                    adminBuilder.AddMarkupContent(114, "\n                        ");
                    adminBuilder.OpenElement(115, "div");
                    adminBuilder.AddAttribute(116, "class", "viewHorizontal");
                    adminBuilder.OpenComponent<ActiveSettings>(117);
                    // ActiveSettings edits the outing's activation in place and reports edits
                    // through CheckForChanges like the other editors.
                    adminBuilder.AddAttribute(118, "Activatable", Outing);
                    adminBuilder.AddAttribute(119, "CheckForChanges", EventCallback.Factory.Create(this, CheckForChanges));
                    adminBuilder.AddAttribute(120, "Editable", true);
                    adminBuilder.CloseComponent();
                    adminBuilder.AddMarkupContent(121, "\n\n                            ");
                    adminBuilder.OpenComponent<ListCard<City>>(122);
                    adminBuilder.AddAttribute(123, "Editable", true);
                    adminBuilder.AddAttribute(124, "Header", GeneralLocalization.Cities);
                    // ToList hands the card a new list each render, built from the current
                    // contents of CurrentCities.
                    adminBuilder.AddAttribute(125, "Items", CurrentCities.ToList());
                    adminBuilder.AddAttribute(126, "ShowFavorites", true);
                    // The favorite star of each city reflects the IsFeatured flag of that city's
                    // link to this outing.
                    adminBuilder.AddAttribute(127, "GetIsFavorited", new Func<City, bool>(GetIsFavorite));
                    adminBuilder.AddAttribute(128, "FavoriteItemRequested", new Action<City>(FavoriteItemRequested));
                    adminBuilder.AddAttribute(129, "GetItemName", new Func<City, string>(GetCityName));
                    adminBuilder.AddAttribute(130, "AddItemRequested", new Action(AddCityRequested));
                    adminBuilder.AddAttribute(131, "RemoveItemRequested", new Action<City>(RemoveCity));
                    adminBuilder.CloseComponent();
                    adminBuilder.AddMarkupContent(132, "\n\n                            ");
                    adminBuilder.OpenComponent<ListCard<string>>(133);
                    adminBuilder.AddAttribute(134, "Editable", true);
                    adminBuilder.AddAttribute(135, "Header", GeneralLocalization.Categories);
                    // Headings holds AdditionalContent ids; GetHeadingName turns each into a
                    // display name.
                    adminBuilder.AddAttribute(136, "Items", Outing.Headings);
                    adminBuilder.AddAttribute(137, "GetItemName", new Func<string, string>(GetHeadingName));
                    adminBuilder.AddAttribute(138, "AddItemRequested", new Action(AddAdditionalContentRequested));
                    adminBuilder.AddAttribute(139, "RemoveItemRequested", new Action<string>(RemoveAdditionalContentRequested));
                    adminBuilder.CloseComponent();
                    adminBuilder.AddMarkupContent(140, "\n                            ");
                    adminBuilder.OpenComponent<TeamSelectionCard>(141);
                    adminBuilder.AddAttribute(142, "Editable", true);
                    // TeamChanged stores a null team id as an empty string.
                    adminBuilder.AddAttribute(143, "TeamId", Outing.Team);
                    adminBuilder.AddAttribute(144, "TeamChanged", new Action<string>(TeamChanged));
                    adminBuilder.CloseComponent();
                    adminBuilder.CloseElement();
                    adminBuilder.CloseElement();
                    if (ShowCitySelection)
                    {
                        adminBuilder.OpenComponent<CosmosEntitySelection<City>>(145);
                        // The full city list is offered unfiltered; AddCityComplete ignores a city
                        // that is already linked.
                        adminBuilder.AddAttribute(146, "SelectableObjects", AllCities);
                        adminBuilder.AddAttribute(147, "Filter", new Func<List<City>, string, List<City>>(FilterCities));
                        adminBuilder.AddAttribute(148, "Header", GeneralLocalization.CitySelect);
                        adminBuilder.AddAttribute(149, "GetName", new Func<City, string>(city => city.Name));
                        adminBuilder.AddAttribute(150, "Selected", new Action<City>(AddCityComplete));
                        adminBuilder.AddAttribute(151, "Canceled", new Action(AddCityClose));
                        adminBuilder.CloseComponent();
                    }
                    if (ShowContentSelection)
                    {
                        adminBuilder.OpenComponent<CosmosEntitySelection<AdditionalContent>>(152);
                        adminBuilder.AddAttribute(153, "SelectableObjects", AdditionalContent);
                        adminBuilder.AddAttribute(154, "Filter", new Func<List<AdditionalContent>, string, List<AdditionalContent>>(FilterAdditionalContent));
                        adminBuilder.AddAttribute(155, "Header", GeneralLocalization.CategorySelect);
                        adminBuilder.AddAttribute(156, "GetName", new Func<AdditionalContent, string>(content => LanguageExtensions.Get(content.NameLoc, Language)));
                        adminBuilder.AddAttribute(157, "Selected", new Action<AdditionalContent>(AddAdditionalContent));
                        adminBuilder.AddAttribute(158, "Canceled", new Action(AddContentClose));
                        adminBuilder.CloseComponent();
                    }
                }));
                builder.CloseComponent();
                builder.AddMarkupContent(158, "\n            ");
                builder.AddContent(159, TailContent);
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenComponent<Loader>(160);
                builder.CloseComponent();
            }
            // The popup is driven by HttpErrorHidden and HttpErrorResult. Closing it runs
            // OnCloseHttpError, which also fires any stored close action.
            builder.OpenComponent<HttpError>(161);
            builder.AddAttribute(162, "ErrorHidden", HttpErrorHidden);
            builder.AddAttribute(163, "HttpResponseMessage", HttpErrorResult);
            builder.AddAttribute(164, "CloseCallback", EventCallback.Factory.Create<MouseEventArgs>(this, OnCloseHttpError));
            builder.CloseComponent();
            builder.AddMarkupContent(165, "\n\n");
            builder.OpenComponent<ImageUploadError>(166);
            builder.AddAttribute(167, "ErrorHidden", ImageErrorHidden);
            builder.AddAttribute(168, "ImageError", ImageError);
            // Closing the image error only hides the popup; unlike the HTTP popup it has no
            // follow-up action.
            builder.AddAttribute(169, "CloseCallback", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ImageErrorHidden = true; }));
            builder.CloseComponent();
            builder.AddMarkupContent(170, "\n\n");
            builder.OpenComponent<DeletePopup>(171);
            builder.AddAttribute(172, "Hidden", DeletePopupHidden);
            builder.AddAttribute(173, "CloseCallback", EventCallback.Factory.Create(this, HideDeletePopup));
            builder.AddAttribute(174, "Delete", EventCallback.Factory.Create(this, SendToGarbage));
            // The popup shows the outing name in the current language, or no name while nothing is
            // loaded.
            builder.AddAttribute(175, "Name", Outing == null ? null : LanguageExtensions.Get(Outing.NameLoc, Language));
            builder.CloseComponent();
        }

        /// <summary>
        /// Order matters here. The preferred language and the listed entity types are loaded before
        /// any Get...ById call or All... list is used. An unauthenticated user returns immediately,
        /// which leaves Outing null and the Loader showing.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            if (!await DataHandler.IsUserAuthenticated())
            {
                return;
            }
            Language = await DataHandler.GetPrefferedLanguage();

            await DataHandler.Load(new CosmosEntityType[]
            {
                CosmosEntityType.Outing,
                CosmosEntityType.City,
                CosmosEntityType.Sound,
                CosmosEntityType.Experience,
                CosmosEntityType.Team,
                CosmosEntityType.AdditionalContent
            });

            // A parent-supplied Outing skips both creation and loading; its content is still
            // resolved below.
            if (Outing == null)
            {                
                if (string.IsNullOrEmpty(OutingId))
                {
                    // A new outing is registered with the creator before any edits, and
                    // _initialOuting stays empty.
                    _newOuting = true;
                    Outing = new Outing();
                    DataHandler.RegisterCreator(Outing);
                }
                else
                {
                    var outing = await DataHandler.GetOutingById(OutingId);
                    if (outing != null)
                    {
                        // The snapshot is taken from the fetched object, and all edits go to the
                        // deep copy. Undoing every change therefore makes the JSON equal again and
                        // turns HasEdited off.
                        _initialOuting = outing.ToJson();
                        Outing = outing.DeepCopy();
                    }
                    else
                    {
                        // The not-found popup is shown and the method returns early, so Outing
                        // stays null and no content or city data is prepared.
                        HttpErrorOccurred(new SyncRequestResponse(false, HttpStatusCode.NotFound, GeneralLocalization.IdNotFoundError));
                        return;
                    }
                }                
            }
            // Each content item is resolved through the handler by its type. Items of other types,
            // and ids with no matching experience or sound, produce no card.
            foreach (var content in Outing.OutingContent)
            {
                switch (content.Type) {

                    case ContentItem.ContentType.Experience:
                        var experience = await DataHandler.GetExperienceById(content.Id);
                        if(experience != null)
                        {
                            _experiences.Add(experience);
                        }
                        else if(await DataHandler.FilterModeratedContentForId<Experience>(content.Id)!= null)
                        {
                        }

                        break;
                    case ContentItem.ContentType.Sound:
                        var sound = await DataHandler.GetSoundById(content.Id);
                        if (sound != null)
                        {
                            _sounds.Add(sound);
                        }
                        else if (await DataHandler.FilterModeratedContentForId<Sound>(content.Id) != null)
                        {
                        }
                        break;
                    default:
                        break;
                }                
            }

            // City and category data is prepared only for admins, matching the admin-only section
            // in the render tree.
            if (DataHandler.IsAdmin){
                AdditionalContent = DataHandler.AllAdditionalContent;
                AllCities = DataHandler.AllCities;
                // A city counts as linked when its Outings list has an entry with this outing's
                // id; a null Outings list counts as not linked. Deep copies let featured toggles
                // and unlinks stay local until UpdateCities is called.
                CurrentCities = DataHandler.AllCities.Where(c => c.Outings?.Any(e => e.Id == Outing.Id) ?? false).Select(c => c.DeepCopy()).ToList();
                // Both pending dictionaries start empty, so HasEdited depends only on the outing
                // JSON until the first city edit.
                RemovedCities = new Dictionary<string, City>();
                AddedCities = new Dictionary<string, City>();
            }
        }

        /// <summary>
        /// This only opens the selection dialog; SelectedExperience or CanceledExperienceSelection
        /// closes it.
        /// </summary>
        void AddExperience()
        {
            ShowExperienceSelection = true;
            StateHasChanged();
        }

       void AddSound(){
            ShowSoundSelection = true;
            StateHasChanged();
        }

        /// <summary>
        /// async void, so a caller such as SaveAs continues as soon as the first await yields. A
        /// null Outing means nothing was loaded, so there is nothing to save.
        /// </summary>
        public async void SaveAndReturn()
        {
            if (Outing == null)
            {
                return;
            }
            IsProcessing = true;
            // In a moderated edit the parent saves through SaveEntity, and the page stays where it
            // is rather than navigating back.
            if (!string.IsNullOrEmpty(ModeratedId))
            {
                await SaveEntity.InvokeAsync();

                IsProcessing = false;
                StateHasChanged();
                return;
            }
            
            // A non-admin's edit is sent to the moderation queue instead. CreateCopyInModQueue
            // clears IsProcessing itself and navigates on success.
            if (!DataHandler.IsAdmin)
            {
                CreateCopyInModQueue();
                return;
            }
            // A deep copy is sent, so the page's own Outing is not the object handed to the sync.
            SyncRequestResponse response = await DataHandler.SyncCosmosEntity(Outing.DeepCopy(), _newOuting);

            //If failed show info to the user
            if (!response.IsSuccess())
            {
                // On failure the error popup opens and the page stays, keeping the pending city
                // edits so the user can retry.
                HttpErrorResult = response;
                HttpErrorHidden = false;
                IsProcessing = false;
                StateHasChanged();
                return;
            }
            // Cleared only after a successful sync. A retry after a later city failure then sends
            // the outing with the create flag false, and Back no longer goes to the outing list.
            _newOuting = false;

            //If user is admin also update related cities
            if (DataHandler.IsAdmin)
            {
                // City updates run only after the outing itself was saved. Each pending city,
                // whether linked, featured or unlinked, is sent as a deep copy with its Outings
                // entry for this outing already added, changed or removed.
                var cityResponse = await DataHandler.UpdateCities(AddedCities.Values.Concat(RemovedCities.Values).Select(c => c.DeepCopy()));

                //If failed show info to the user
                if (!cityResponse.IsSuccess())
                {
                    HttpErrorResult = cityResponse;
                    HttpErrorHidden = false;
                    IsProcessing = false;
                    StateHasChanged();
                    return;
                }

                // Cleared only after the city update succeeded, so a failed update leaves them
                // pending for another save.
                AddedCities.Clear();
                RemovedCities.Clear();
            }
            
            // Back runs only after both the outing sync and the city update succeeded.
            IsProcessing = false;
            StateHasChanged();
            Back();
        }

        /// <summary>
        /// Back checks the cases in order: a moderated edit returns to the moderated list, an
        /// unsaved new outing to the outing list, and anything else to the view page of this
        /// outing's id.
        /// </summary>
        public void Back()
        {
            if (!string.IsNullOrEmpty(ModeratedId))
            {
                Navigation.NavigateTo("moderated");
                return;
            }

            if (_newOuting)
            {
                Navigation.NavigateTo("outings");
                return;
            }

            if (Outing != null)
            {
                Navigation.NavigateTo("outingview/" + Outing.Id);
            }
        }

        void OnLanguageChanged(Language language)
        {
            Language = language;
            StateHasChanged();
        }

        bool IsProcessing { get; set; }

        /// <summary>
        /// Called by OutingCard when an image fails. The error is stored and the image popup shown.
        /// </summary>
        void ImageErrorOccurred(Culture_Models.Models.ImageError imageError)
        {
            ImageError = imageError;
            ImageErrorHidden = false;
            StateHasChanged();
        }

        /// <summary>
        /// Used both by OutingCard and by the load failure. The optional onClose action is stored
        /// and later run once when the user closes the popup.
        /// </summary>
        void HttpErrorOccurred(SyncRequestResponse httpResponse, Action? onClose = null)
        {
            OnCloseHttp = onClose;
            HttpErrorResult = httpResponse;
            HttpErrorHidden = false;
            StateHasChanged();
        }

        Action? OnCloseHttp { get; set; }

        /// <summary>
        /// The close action is invoked and then cleared, so it fires at most once per error.
        /// </summary>
        void OnCloseHttpError()
        {
            OnCloseHttp?.Invoke();
            OnCloseHttp = null;
            HttpErrorHidden = true;
        }

        /// <summary>
        /// Called by the selection dialog. A new content item is added to OutingContent and the
        /// entity is added to _experiences so its card appears without reloading.
        /// </summary>
        void SelectedExperience(Experience experience)
        {
            // If outing is null or experience alread in outing abort
            if (Outing == null || Outing.OutingContent.Any(c => c.Id == experience.Id))
            {
                return;
            }

            // The duplicate check above compares ids across all content types, not only
            // experiences.
            Outing.OutingContent.Add(new ContentItem()
            {
                Id = experience.Id,
                Type = ContentItem.ContentType.Experience
            });
            _experiences.Add(experience);
            ShowExperienceSelection = false;
            CheckForChanges();
            StateHasChanged();
        }

        void CanceledExperienceSelection()
        {
            ShowExperienceSelection = false;
            StateHasChanged();
        }
        
        bool ShowExperienceSelection {get;set;}

        /// <summary>
        /// The sound counterpart of SelectedExperience, adding a Sound content item and a card.
        /// </summary>
        void SelectedSound(Sound sound)
        {
            // If outing is null or sound alread in outing abort
            if (Outing == null || Outing.OutingContent.Any(c => c.Id == sound.Id))
            {
                return;
            }

            Outing.OutingContent.Add(new ContentItem()
            {
                Id = sound.Id,
                Type = ContentItem.ContentType.Sound
            });
            _sounds.Add(sound);
            ShowSoundSelection = false;
            CheckForChanges();
            StateHasChanged();
        }
        /// <summary>
        /// HasEdited is true when the outing's JSON differs from the snapshot or when any city edit
        /// is pending. Toggling a city's featured flag twice restores its JSON, but the city stays
        /// in AddedCities, so the save button stays enabled.
        /// </summary>
        public void CheckForChanges()
        {
            if (Outing == null)
            {
                return;
            }
            var currentOuting = Outing.ToJson();
            HasEdited = _initialOuting != currentOuting || AddedCities.Count != 0 || RemovedCities.Count != 0;
            StateHasChanged();
        }
        bool HasEdited { get; set; }
        void CanceledSoundSelection()
        {
            ShowSoundSelection = false;
            StateHasChanged();
        }
        
        bool ShowSoundSelection {get;set;}

        void ShowDeletePopup()
        {
            DeletePopupHidden = false;
            StateHasChanged();
        }

        /// <summary>
        /// The entry is found by content id in OutingContent; a null Outing yields index -1 and
        /// nothing happens. Its type decides which card list loses the entity before the entry
        /// itself is removed.
        /// </summary>
        void RemoveFromOuting(string contentId)
        {
            var index = Outing?.OutingContent.FindIndex(c => c.Id == contentId) ?? -1;
            if (index < 0 || Outing == null)
            {
                return;
            }
            switch (Outing.OutingContent[index].Type)
            {
                case ContentItem.ContentType.Experience:
                    var iExperience = _experiences.FindIndex(e => e.Id == contentId);
                    if (iExperience >= 0)
                    {
                        _experiences.RemoveAt(iExperience);
                    }
                    break;
                case ContentItem.ContentType.Sound:
                    var iSound = _sounds.FindIndex(e => e.Id == contentId);
                    if (iSound >= 0)
                    {
                        _sounds.RemoveAt(iSound);
                    }
                    break;
				// These types have no card list on this page, so only the OutingContent entry is
				// removed.
				case ContentItem.ContentType.AdditionalContent:
				case ContentItem.ContentType.City:
					break;
			}
            Outing.OutingContent.RemoveAt(index);
            CheckForChanges();
        }

        /// <summary>
        /// The category's Name is returned, or the raw id when no loaded category matches.
        /// </summary>
        string GetHeadingName(string headingId)
        {
            return  AdditionalContent.FirstOrDefault(h => h.Id == headingId)?.Name ?? headingId;
        }

        string GetCityName(City city)
        {
            return city.Name;
        }

        void AddCityComplete(City city)
        {
            // A city already linked on this page is ignored, because the selection lists every
            // city. The shared city still links the outing after it was removed here, so the
            // page's list decides.
            if (Outing == null || CurrentCities.Any(c => c.Id == city.Id))
            {
                return;
            }
            // Re-adding a city removed in this session reuses the removed instance, so the link is
            // restored on the same object that sits in RemovedCities. For example, removing city X
            // and then choosing it again leaves X with a fresh, non-featured link in both
            // CurrentCities and AddedCities. Any other city is deep-copied from the selection
            // list.
            var newCity = RemovedCities.Remove(city.Id, out var removed) ? removed: city.DeepCopy();

            // A city that was never linked may have no Outings list yet.
            newCity.Outings ??= new List<CityItem>();
            newCity.Outings.Add(new CityItem
            {
                Id = Outing.Id,
                IsFeatured = false
            });
            CurrentCities.Add(newCity);
            // The indexer is used because a city added or featured earlier in this session and
            // then removed is still pending here.
            AddedCities[newCity.Id] = newCity;
            ShowCitySelection = false;
            CheckForChanges();
        }

        void AddCityClose()
        {
            ShowCitySelection = false;
            StateHasChanged();
        }

        /// <summary>
        /// This only opens the city dialog; AddCityComplete or AddCityClose closes it.
        /// </summary>
        void AddCityRequested()
        {
            ShowCitySelection = true;
            StateHasChanged();
        }

        void AddAdditionalContentRequested()
        {
            ShowContentSelection = true;
            StateHasChanged();
        }

        /// <summary>
        /// The category id is removed from Headings; an id that is not present leaves the list
        /// unchanged.
        /// </summary>
        void RemoveAdditionalContentRequested(string headingId)
        {
            Outing?.Headings.Remove(headingId);
            CheckForChanges();
        }

        /// <summary>
        /// Acts only when the city actually carries a link to this outing. The link is removed from
        /// the instance shown in CurrentCities, and that same instance is recorded in
        /// RemovedCities, so the update sends the city without the link and its featured state is
        /// lost.
        /// </summary>
        void RemoveCity(City city)
        {
			if (Outing is null || city.Outings is null)
            {
                return;
            }
			var removableItem = city.Outings.FirstOrDefault(e => e.Id == Outing.Id);
			if (removableItem is null)
			{
				return;
			}
			city.Outings.Remove(removableItem);
			CurrentCities.Remove(city);
			RemovedCities[city.Id] = city;
			CheckForChanges();
        }

        /// <summary>
        /// A category already in Headings is ignored, so the dialog stays open until a new one is
        /// chosen or it is cancelled.
        /// </summary>
        void AddAdditionalContent(AdditionalContent content)
        {
            if (Outing == null || Outing.Headings.Any(h => h == content.Id))
            {
                return;
            }
            Outing.Headings.Add(content.Id);
            ShowContentSelection = false;
            CheckForChanges();
        }

        void AddContentClose()
        {
            ShowContentSelection = false;
            StateHasChanged();
        }

        /// <summary>
        /// True only when the city has a link to this outing and that link is featured.
        /// </summary>
        bool GetIsFavorite(City city)
        {
            if (city.Outings == null || Outing == null)
            {
                return false;
            }
            return city.Outings.FirstOrDefault((c) => c.Id == Outing.Id)?.IsFeatured ?? false;
        }

        /// <summary>
        /// On the first toggle for a city that is not already pending, a deep copy is made,
        /// registered in AddedCities and put in place of the original in CurrentCities. The swap
        /// finds the original by reference through IndexOf. Later toggles reuse the registered
        /// copy.
        /// </summary>
        void FavoriteItemRequested(City city)
        {
            if (Outing == null)
            {
                return;
            }
            if(!AddedCities.TryGetValue(city.Id, out City newCity))
            {
                newCity = city.DeepCopy();
                AddedCities.Add(newCity.Id, newCity);
                var cityIndex = CurrentCities.IndexOf(city);
                if (cityIndex >= 0)
                {
                    CurrentCities[cityIndex] = newCity;
                }
            }
            // A copy with no link to this outing toggles nothing, but it stays registered in
            // AddedCities.
            var current = newCity.Outings?.FirstOrDefault((c) => c.Id == Outing.Id);
            if (current == null)
            {
                return;
            }
            // Example: a non-featured link becomes featured on the first click and non-featured
            // again on the second.
            current.IsFeatured = !current.IsFeatured;
            CheckForChanges();
        }

        void TeamChanged(string teamId)
        {
            if(Outing == null) { return; }
            Outing.Team = teamId ?? "";
            CheckForChanges();
        }

        /// <summary>
        /// Outside moderation the outing is moved to the garbage through the handler and the page
        /// goes to the outing list. On failure the delete popup closes and the error popup opens
        /// instead. A moderated edit delegates to the parent.
        /// </summary>
        public async void SendToGarbage()
        {
            if (Outing == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(ModeratedId))
            {
                SyncRequestResponse response = await DataHandler.GarbageCosmosEntity(Outing);

                if (!response.IsSuccess())
                {
                    HideDeletePopup();
                    HttpErrorResult = response;
                    HttpErrorHidden = false;
                    StateHasChanged();
                    return;
                }
                Navigation.NavigateTo("outings");
            }
            else
            { 
                await GarbageEntity.InvokeAsync();
            }
        }

        void HideDeletePopup()
        {
            DeletePopupHidden = true;
        }

        /// <summary>
        /// Turns the current edit into a new, inactive outing under a fresh id and then runs the
        /// normal save path. The name in the current language is read once, through ??= on the
        /// first key. Every language entry then becomes that name followed by the duplicated marker
        /// and today's short date.
        /// </summary>
        void SaveAs()
        {
            if (Outing == null)
            {
                return;
            }
            Outing.Id = Guid.NewGuid().ToString();
            string? baseName = null;
            foreach (var key in Outing.NameLoc.Keys)
            {
                baseName ??= Outing.NameLoc.Get(Language);
                Outing.NameLoc[key] = baseName + $"[{GeneralLocalization.Duplicated} {DateTime.Today:d}]";
            }
            Outing.IsActive = false;
            SaveAndReturn();
        }

        /// <summary>
        /// Queues a deep copy for moderation. On success the moderated id is stored and the page
        /// moves to the moderated editor for that id; on failure the error popup opens and the page
        /// stays.
        /// </summary>
        private async void CreateCopyInModQueue()
        {
            if (Outing == null)
            {
                return;
            }

            IsProcessing = true;
            ModeratedSyncResponse response = await DataHandler.MakeModeratedCopy(Outing.DeepCopy());

            //If failed show info to the user
            if (!response.IsSuccess())
            {
                HttpErrorResult = response;
                HttpErrorHidden = false;
                IsProcessing = false;
                StateHasChanged();
                return;
            }
            ModeratedId = response.ModeratedEntity.Id;

            IsProcessing = false;
            StateHasChanged();
            Navigation.NavigateTo("moderatededit/" + ModeratedId);
        }

        /// <summary>
        /// The dialog filters experiences by matching the search text against their localized names
        /// with AnyContains.
        /// </summary>
        static List<Experience> FilterExperiences(List<Experience> allExperiences, string filterText)
        {
            return allExperiences.Where(e => e.NameLoc.AnyContains(filterText)).ToList();
        }

        static List<Sound> FilterSounds(List<Sound> allSounds, string filterText)
        {
            return allSounds.Where(e => e.NameLoc.AnyContains(filterText)).ToList();
        }

        /// <summary>
        /// Cities are matched on their single Name with string.Contains, which is an ordinal,
        /// case-sensitive match.
        /// </summary>
        static List<City> FilterCities(List<City> list, string searchTerm)
        {
            return list.Where(l => l.Name.Contains(searchTerm)).ToList();
        }

        /// <summary>
        /// Categories are matched against their localized names with AnyContains, like experiences
        /// and sounds.
        /// </summary>
        static List<AdditionalContent> FilterAdditionalContent(List<AdditionalContent> list, string searchTerm)
        {
            return list.Where(l => l.NameLoc.AnyContains(searchTerm)).ToList();
        }
    }
}
