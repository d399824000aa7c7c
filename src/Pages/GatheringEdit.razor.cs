/*
 * Backs an authorized Blazor page that creates or edits a gathering, builds its markup in code,
 * and keeps all edits on a working copy until the user saves. OnInitializedAsync picks one of
 * three sources: a gathering passed in by a hosting page, a new empty one, or a deep copy of the
 * stored one. It also stores a JSON snapshot of the stored version. Each edit runs
 * CheckForChanges, which compares the copy's current JSON with that snapshot to enable saving.
 * Calendar events reach the page from JavaScript through static JSInvokable methods, which forward
 * to delegates that the most recently initialized instance sets. Saving goes one of three ways: to
 * the hosting page's callback, into a moderation copy for non-admins, or straight to the database
 * for admins.
 */
using Culture_Models.Models;
using SolbeVan.Client.Handlers;
using SolbeVan.Client.Interfaces;
using SolbeVan.Client.Localization;
using SolbeVan.Client.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Net;
using System.Net.Http;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.JSInterop;
using static SolbeVan.Client.Handlers.SharedConstants;
using Culture_Models.Interfaces;
using EventItem = Culture_Models.Models.EventItem;

namespace SolbeVan.Client.Pages
{
    /// <summary>
    /// Three routes share this component: "/gatheringadd" and "/gatheringedit" without an id start
    /// a new gathering, and "/gatheringedit/{GatheringId}" loads an existing one.
    /// </summary>
    [Authorize]
    [Route("/gatheringadd")]
    [Route("/gatheringedit")]
    [Route("/gatheringedit/{GatheringId}")]
    public class GatheringEdit : LayoutComponentBase, IEditPage
    {
        /// <summary>
        /// These three static delegates let the static JSInvokable methods reach an instance.
        /// OnInitializedAsync overwrites them each time, so calendar calls from JavaScript go to
        /// whichever GatheringEdit instance initialized last.
        /// </summary>
        private static Action<EventItem>? _eventChangedEvent;
        private static Action<EventItem>? _enableEditEventPopupEvent;
        private static Action<DateTime, DateTime>? _enableAddEventPopupEvent;
        /// <summary>
        /// Set only when OnInitializedAsync creates a fresh gathering. It hides the delete buttons,
        /// makes Back return to the list, and tells SyncCosmosEntity that the entity is new.
        /// SaveAndReturn clears it after a successful admin save.
        /// </summary>
        private bool _newGathering;

        public GatheringEdit()
        {
        }

        /// <summary>
        /// Renders the title, the authorized content and four overlays. The HTTP error, image
        /// error, event and delete overlays are always in the tree and show or hide through their
        /// *Hidden flags. Each sequence number marks one call site so Blazor can diff renders, so
        /// the numbers must stay fixed for each site.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder => titleBuilder.AddContent(2, GeneralLocalization.GatheringEdit)));
            builder.CloseComponent();

            // The Authorized fragment ignores the authentication state and always renders
            // BuildAuthorizedContent. Users who are not authorized see only NotAuthorizedView.
            builder.OpenComponent<AuthorizeView>(4);
            builder.AddAttribute(5, "Authorized", (RenderFragment<AuthenticationState>)(context => BuildAuthorizedContent));
            builder.AddAttribute(117, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => notAuthorizedBuilder =>
            {
                notAuthorizedBuilder.OpenComponent<NotAuthorizedView>(118);
                notAuthorizedBuilder.CloseComponent();
            }));
            builder.CloseComponent();

            // HttpErrorResult and OnCloseHttp are set together by HttpErrorOccurred. Closing this
            // overlay runs OnCloseHttpError, which invokes any stored close action.
            builder.OpenComponent<HttpError>(120);
            builder.AddAttribute(121, "ErrorHidden", HttpErrorHidden);
            builder.AddAttribute(122, "HttpResponseMessage", HttpErrorResult);
            builder.AddAttribute(123, "CloseCallback", EventCallback.Factory.Create<MouseEventArgs>(this, OnCloseHttpError));
            builder.CloseComponent();

            builder.OpenComponent<ImageUploadError>(125);
            builder.AddAttribute(126, "ErrorHidden", ImageErrorHidden);
            builder.AddAttribute(127, "ImageError", ImageError);
            builder.AddAttribute(128, "CloseCallback", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ImageErrorHidden = true; }));
            builder.CloseComponent();

            // The popup edits whatever GatheringEvent currently holds. EnableAdd and EnableEdit
            // choose that object and set IsEditEvent, which decides whether the popup acts as add
            // or edit.
            builder.OpenComponent<EventPopup>(130);
            builder.AddAttribute(131, "Hidden", EventPopupHidden);
            builder.AddAttribute(132, "CloseCallback", EventCallback.Factory.Create<MouseEventArgs>(this, () => { EventPopupHidden = true; }));
            builder.AddAttribute(133, "Event", GatheringEvent);
            builder.AddAttribute(134, "IsEdit", IsEditEvent);
            builder.AddAttribute(135, "AddEventCallback", EventCallback.Factory.Create<MouseEventArgs>(this, AddEvent));
            builder.AddAttribute(136, "DeleteEventCallback", EventCallback.Factory.Create<MouseEventArgs>(this, RemoveEvent));
            builder.AddAttribute(137, "UpdateEventCallback", EventCallback.Factory.Create<MouseEventArgs>(this, UpdateEvent));
            builder.CloseComponent();

            // The delete overlay shows the gathering's name in the current Language. It yields
            // null while Gathering is still null.
            builder.OpenComponent<DeletePopup>(139);
            builder.AddAttribute(140, "Hidden", DeletePopupHidden);
            builder.AddAttribute(141, "CloseCallback", EventCallback.Factory.Create(this, HideDeletePopup));
            builder.AddAttribute(142, "Delete", EventCallback.Factory.Create(this, SendToGarbage));
            builder.AddAttribute(143, "Name", Gathering?.NameLoc.Get(Language));
            builder.CloseComponent();
        }

        /// <summary>
        /// Shows a loader until a gathering is available. That covers a user who is not
        /// authenticated, a gathering still loading, and an id that was not found, because in each
        /// case OnInitializedAsync leaves Gathering null.
        /// </summary>
        private void BuildAuthorizedContent(RenderTreeBuilder builder)
        {
            if (Gathering is null)
            {
                builder.OpenComponent<Loader>(116);
                builder.CloseComponent();
                return;
            }

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "mainView");

            // The mobile and desktop bars get the same state and callbacks. Saving is enabled only
            // when HasEdited is true, and a gathering already marked as garbage is passed as
            // ForceDelete.
            builder.OpenComponent<MobileEditTopBar>(8);
            builder.AddAttribute(9, "IsProcessing", IsProcessing);
            builder.AddAttribute(10, "SaveButtonEnabled", HasEdited);
            builder.AddAttribute(11, "HideDeleteButton", _newGathering);
            builder.AddAttribute(12, "Back", EventCallback.Factory.Create(this, Back));
            builder.AddAttribute(13, "Save", EventCallback.Factory.Create(this, SaveAndReturn));
            builder.AddAttribute(14, "Remove", EventCallback.Factory.Create(this, ShowDeletePopup));
            builder.AddAttribute(15, "ForceDelete", Gathering.IsGarbage);
            builder.CloseComponent();

            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "list-spacer viewVertical viewPage");

            builder.OpenComponent<DesktopEditBar>(19);
            builder.AddAttribute(20, "IsProcessing", IsProcessing);
            builder.AddAttribute(21, "SaveButtonEnabled", HasEdited);
            builder.AddAttribute(22, "HideDeleteButton", _newGathering);
            builder.AddAttribute(23, "Back", EventCallback.Factory.Create(this, Back));
            builder.AddAttribute(24, "Save", EventCallback.Factory.Create(this, SaveAndReturn));
            builder.AddAttribute(25, "Remove", EventCallback.Factory.Create(this, ShowDeletePopup));
            builder.AddAttribute(26, "ForceDelete", Gathering.IsGarbage);
            builder.CloseComponent();

            builder.AddContent(28, HeaderContent);

            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "cardView");
            // The card reports changes through CheckForChanges and reports image and HTTP failures
            // back to this page. Language changes from the card rerender the whole page in the new
            // language.
            builder.OpenComponent<GatheringCard>(32);
            builder.AddAttribute(33, "Gathering", Gathering);
            builder.AddAttribute(34, "ImageErrorOccurred", new Action<ImageError>(ImageErrorOccurred));
            builder.AddAttribute(35, "HttpErrorOccurred", new Action<UrlRequestResponse, Action>(HttpErrorOccurred));
            builder.AddAttribute(36, "Language", Language);
            builder.AddAttribute(37, "LanguageChanged", new Action<Language>(OnLanguageChanged));
            builder.AddAttribute(38, "ChangeCallback", EventCallback.Factory.Create(this, CheckForChanges));
            builder.AddAttribute(39, "Page", PageType.GatheringEdit);
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(41, "div");
            builder.AddAttribute(42, "class", "verticalGroup tinyGap");
            builder.OpenElement(43, "h1");
            builder.AddContent(44, GeneralLocalization.Settings);
            builder.CloseElement();

            builder.OpenElement(46, "div");
            builder.AddAttribute(47, "class", "viewHorizontal");
            builder.OpenComponent<ItemCard<ActivityTypeContent>>(48);
            builder.AddAttribute(49, "Editable", true);
            builder.AddAttribute(50, "Header", GeneralLocalization.ActivityType);
            builder.AddAttribute(51, "Item", SelectedActivity);
            builder.AddAttribute(52, "GetItemName", new Func<ActivityTypeContent, string>(activity => activity.NameLoc.Get(Language)));
            builder.AddAttribute(53, "ChangeItemRequested", new Action(ChangeActivityRequested));
            builder.CloseComponent();

            // The linked-entity card depends on the selected activity's LinkedType. No activity
            // (null) is treated like Location and shows a location card headed by LocationHeader.
            // Outing shows an outing card. Any other value throws.
            switch (SelectedActivity?.LinkedType)
            {
                case null:
                case ActivityContentType.Location:
                    builder.OpenComponent<ItemCard<Location>>(54);
                    builder.AddAttribute(55, "Editable", true);
                    builder.AddAttribute(56, "Header", LocationHeader);
                    builder.AddAttribute(57, "Item", SelectedLinkedEntity as Location);
                    builder.AddAttribute(58, "GetItemName", new Func<Location, string>(location => location.NameLoc.Get(Language)));
                    builder.AddAttribute(59, "ChangeItemRequested", new Action(ChangeLinkedEntityRequested));
                    builder.CloseComponent();
                    break;
                case ActivityContentType.Outing:
                    builder.OpenComponent<ItemCard<Outing>>(60);
                    builder.AddAttribute(61, "Editable", true);
                    builder.AddAttribute(62, "Header", GeneralLocalization.Outing);
                    builder.AddAttribute(63, "Item", SelectedLinkedEntity as Outing);
                    builder.AddAttribute(64, "GetItemName", new Func<Outing, string>(outing => outing.NameLoc.Get(Language)));
                    builder.AddAttribute(65, "ChangeItemRequested", new Action(ChangeLinkedEntityRequested));
                    builder.CloseComponent();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            builder.CloseElement();
            builder.CloseElement();

            // The calendar gets the live Gathering. Its JavaScript side calls back into the static
            // JSInvokable methods below to add, edit or move events.
            builder.OpenElement(67, "div");
            builder.AddAttribute(68, "class", "list-spacer");
            builder.OpenComponent<EventCalender>(69);
            builder.AddAttribute(70, "Gathering", Gathering);
            builder.AddAttribute(71, "Editable", true);
            builder.CloseComponent();
            builder.CloseElement();

            // Only users who meet the "Admin" policy see the activation settings and team
            // selection. Both write straight into Gathering.
            builder.OpenComponent<AuthorizeView>(73);
            builder.AddAttribute(74, "Policy", "Admin");
            builder.AddAttribute(75, "Authorized", (RenderFragment<AuthenticationState>)(developer => adminBuilder =>
            {
                adminBuilder.OpenElement(76, "div");
                adminBuilder.AddAttribute(77, "class", "verticalGroup tinyGap");
                adminBuilder.OpenElement(78, "div");
                adminBuilder.AddAttribute(79, "class", "pageHeading");
                adminBuilder.AddContent(80, GeneralLocalization.Developer);
                adminBuilder.CloseElement();
                adminBuilder.OpenElement(82, "div");
                adminBuilder.AddAttribute(83, "class", "viewHorizontal");
                adminBuilder.OpenComponent<ActiveSettings>(84);
                adminBuilder.AddAttribute(85, "Activatable", Gathering);
                adminBuilder.AddAttribute(86, "CheckForChanges", EventCallback.Factory.Create(this, CheckForChanges));
                adminBuilder.AddAttribute(87, "Editable", true);
                adminBuilder.CloseComponent();
                adminBuilder.OpenComponent<TeamSelectionCard>(89);
                adminBuilder.AddAttribute(90, "TeamId", Gathering.Team);
                adminBuilder.AddAttribute(91, "TeamChanged", new Action<string>(TeamChanged));
                adminBuilder.CloseComponent();
                adminBuilder.CloseElement();
                adminBuilder.CloseElement();
            }));
            builder.CloseComponent();

            builder.AddContent(93, TailContent);
            builder.CloseElement();
            builder.CloseElement();

            // The selection overlay follows the same LinkedType mapping as the card above. Null or
            // Location opens a city-aware location picker; Outing opens a searchable outing list
            // from DataHandler.AllOutings.
            if (ShowLinkedEntitySelection)
            {
                switch (SelectedActivity?.LinkedType)
                {
                    case null:
                    case ActivityContentType.Location:
                        builder.OpenComponent<GatheringLocationSelection>(94);
                        builder.AddAttribute(95, "Header", GeneralLocalization.LocationSelect);
                        builder.AddAttribute(96, "SelectableCities", DataHandler.AllCities);
                        builder.AddAttribute(97, "SelectableLocations", Locations);
                        builder.AddAttribute(98, "Selected", EventCallback.Factory.Create<Location>(this, ChangeLocation));
                        builder.AddAttribute(99, "Canceled", EventCallback.Factory.Create(this, CancelShowLinkedSelection));
                        builder.AddAttribute(100, "GetLocationName", new Func<Location, string>(location => location.NameLoc.Get(Language)));
                        builder.AddAttribute(101, "GetCityName", new Func<City, string>(GetCityName));
                        builder.CloseComponent();
                        break;
                    case ActivityContentType.Outing:
                        builder.OpenComponent<CosmosEntitySelection<Outing>>(102);
                        builder.AddAttribute(103, "Header", GeneralLocalization.OutingSelect);
                        builder.AddAttribute(104, "Filter", new Func<List<Outing>, string, List<Outing>>(FilterOutings));
                        builder.AddAttribute(105, "GetName", new Func<Outing, string>(outing => outing.NameLoc.Get(Language)));
                        builder.AddAttribute(106, "SelectableObjects", DataHandler.AllOutings);
                        builder.AddAttribute(107, "Selected", new Action<Outing>(ChangeOuting));
                        builder.AddAttribute(108, "Canceled", new Action(CancelShowLinkedSelection));
                        builder.CloseComponent();
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            // Picking an activity here calls ChangeActivity. That may clear the linked entity when
            // the new activity links to a different type.
            if (ShowActivitySelection)
            {
                builder.OpenComponent<CosmosEntitySelection<ActivityTypeContent>>(109);
                builder.AddAttribute(110, "Filter", new Func<List<ActivityTypeContent>, string, List<ActivityTypeContent>>(FilterActivities));
                builder.AddAttribute(111, "Header", GeneralLocalization.ActivityTypeSelect);
                builder.AddAttribute(112, "GetName", new Func<ActivityTypeContent, string>(activity => activity.NameLoc.Get(Language)));
                builder.AddAttribute(113, "SelectableObjects", Activities);
                builder.AddAttribute(114, "Selected", new Action<ActivityTypeContent>(ChangeActivity));
                builder.AddAttribute(115, "Canceled", new Action(CancelChangeActivity));
                builder.CloseComponent();
            }
        }

        private static string GetCityName(City city)
        {
            return city.Name;
        }

        /// <summary>
        /// Keeps outings whose localized name matches the search term in any language, through
        /// NameLoc.AnyContains. FilterActivities below does the same for activity types.
        /// </summary>
        private static List<Outing> FilterOutings(List<Outing> list, string searchTerm)
        {
            return list.Where(l => l.NameLoc.AnyContains(searchTerm)).ToList();
        }

        private static List<ActivityTypeContent> FilterActivities(List<ActivityTypeContent> list, string searchTerm)
        {
            return list.Where(l => l.NameLoc.AnyContains(searchTerm)).ToList();
        }

        /// <summary>
        /// Route value. Ignored when a Gathering parameter is passed in, and overwritten with that
        /// gathering's Id during initialization.
        /// </summary>
        [Parameter]
        public string GatheringId { get; set; }
        [Inject]
        private IJSRuntime JSRuntime { get; set; }
        [Parameter]
        public RenderFragment HeaderContent { get; set; }
        [Parameter]
        public RenderFragment TailContent { get; set; }
        /// <summary>
        /// When set, the page is editing a moderated copy hosted by another page. SaveAndReturn and
        /// SendToGarbage then only invoke SaveEntity or GarbageEntity.
        /// </summary>
        [Parameter]
        public string ModeratedId { get; set; } = null!;
        [Parameter]
        public EventCallback SaveEntity { get; set; }
        [Parameter]
        public EventCallback GarbageEntity { get; set; }
        /// <summary>
        /// Optional gathering supplied by a hosting page. When it is null, OnInitializedAsync
        /// creates or loads one.
        /// </summary>
        [Parameter]
        public Gathering? Gathering { get; set; }
        private bool IsEditEvent { get; set; }

        [Inject] private IStringLocalizer<GeneralLocalization> Loc { get; set; }
        [Inject] private System.Net.Http.HttpClient Http { get; set; } = null!;
        /// <summary>
        /// The event the popup is showing. A fresh instance is used for adding, and the matching
        /// list entry for editing.
        /// </summary>
        private GatheringEvent GatheringEvent { get; set; } = new GatheringEvent();
        public bool DeletePopupHidden { get; set; } = true;
        public bool HttpErrorHidden { get; set; } = true;
        public bool ImageErrorHidden { get; set; } = true;
        private bool EventPopupHidden { get; set; } = true;
        /// <summary>
        /// Shared by every failure path, both sync and garbage results and errors reported by the
        /// card. It is read only while HttpErrorHidden is false.
        /// </summary>
        private SyncRequestResponse HttpErrorResult { get; set; } = null!;
        private ImageError ImageError { get; set; } = null!;
        /// <summary>
        /// Filled from DataHandler after DataHandler.Load, so the lists are read only after the
        /// needed entity types are loaded.
        /// </summary>
        private List<Location> Locations { get; set; } = new List<Location>();
        private List<ActivityTypeContent> Activities { get; set; } = new List<ActivityTypeContent>();
        [Inject] private NavigationManager Navigation { get; set; } = null!;
        private Language Language { get; set; } = default!;

        [Inject] private DataBaseHandler DataHandler { get; set; } = null!;
        /// <summary>
        /// SelectedActivity, SelectedLinkedEntity and SelectedCity mirror Gathering.ActivityId,
        /// LinkedId and CityId as loaded objects for display. The change handlers update both sides
        /// together.
        /// </summary>
        public ActivityTypeContent? SelectedActivity { get; set; }
        public ICosmosEntity? SelectedLinkedEntity { get; set; }
        public City? SelectedCity { get; set; }
        /// <summary>
        /// At most one of these overlay flags is set by the request handlers at a time. Selecting
        /// or cancelling clears it.
        /// </summary>
        private bool ShowLinkedEntitySelection { get; set; }
        private bool ShowActivitySelection { get; set; }
        /// <summary>
        /// JSON of the gathering as stored. It stays empty for new gatherings and for gatherings
        /// passed in by a host, so the first CheckForChanges after any edit sets HasEdited to true.
        /// </summary>
        private string _initialGathering = string.Empty;

        /// <summary>
        /// Runs once per instance. The static delegates are set before the authentication check, so
        /// JavaScript calls reach this instance even if it then returns early.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            _eventChangedEvent = Changed;
            _enableEditEventPopupEvent = EnableEdit;
            _enableAddEventPopupEvent = EnableAdd;
            // Returning here leaves Gathering null, so BuildAuthorizedContent keeps showing the
            // loader.
            if (!await DataHandler.IsUserAuthenticated())
            {
                return;
            }

            // Loads the preferred language and every entity type that the lookups and lists below
            // read from DataHandler.
            Language = await DataHandler.GetPrefferedLanguage();
            await DataHandler.Load(CosmosEntityType.Dynamic, CosmosEntityType.User, CosmosEntityType.Content, CosmosEntityType.City, CosmosEntityType.Location);

            if (Gathering is not null)
            {
                GatheringId = Gathering.Id;
            }
            else if (string.IsNullOrEmpty(GatheringId))
            {
                // RegisterCreator is called on the new gathering before it is edited;
                // _newGathering then changes the delete, back and save paths.
                Gathering = new Gathering();
                DataHandler.RegisterCreator(Gathering);
                _newGathering = true;
            }
            else
            {
                // The page edits a deep copy, so the cached database object stays untouched until
                // a save. The snapshot is taken from the original before copying.
                var dbGathering = await DataHandler.GetGatheringById(GatheringId);
                if (dbGathering is not null)
                {
                    _initialGathering = dbGathering.ToJson();
                    Gathering = dbGathering.DeepCopy()!;
                }
                else
                {
                    // A missing id shows a 404-style error and stops initialization. Gathering
                    // stays null, so only the loader and the error render.
                    HttpErrorOccurred(new SyncRequestResponse(false, HttpStatusCode.NotFound, GeneralLocalization.IdNotFoundError));
                    return;
                }
            }
            Locations = DataHandler.AllLocations;
            Activities = DataHandler.AllAdditionalContent.OfType<ActivityTypeContent>().ToList();
            // A blank ActivityId leaves SelectedActivity null, which every LinkedType switch
            // treats as Location.
            if (!string.IsNullOrWhiteSpace(Gathering.ActivityId))
            {
                SelectedActivity = await DataHandler.GetActivityById(Gathering.ActivityId);
            }
            // Records the loaded activity's type so ChangeActivity can detect a switch to a
            // different linked type.
            CurrentLinkedType = SelectedActivity?.LinkedType;
            switch (SelectedActivity?.LinkedType)
            {
                case null:
                case ActivityContentType.Location:
                    SelectedLinkedEntity = await DataHandler.GetLocationById(Gathering.LinkedId);
                    if (SelectedLinkedEntity is Location location)
                    {
                        SelectedCity = await DataHandler.GetCityById(location.CityId);
                    }
                    break;
                case ActivityContentType.Outing:
                    SelectedLinkedEntity = await DataHandler.GetOutingById(Gathering.LinkedId);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// A gathering that was never saved has no view page, so Back returns to the gatherings
        /// list. Otherwise it opens that gathering's view page by Id.
        /// </summary>
        public void Back()
        {
            if (_newGathering || Gathering is null)
            {
                Navigation.NavigateTo("gatherings");
            }
            else
            {
                Navigation.NavigateTo($"gatheringview/{Gathering.Id}");
            }
        }
        /// <summary>
        /// Marks the page as busy and rerenders before any await, so the bars show progress. Then
        /// it takes exactly one of three save paths.
        /// </summary>
        public async void SaveAndReturn()
        {
            if (Gathering is null)
            {
                return;
            }
            IsProcessing = true;
            StateHasChanged();
            // A moderated copy is saved by the hosting page; this page only clears the busy flag
            // afterwards.
            if (!string.IsNullOrEmpty(ModeratedId))
            {
                await SaveEntity.InvokeAsync();
                IsProcessing = false;
                StateHasChanged();
            }
            else if (!DataHandler.IsAdmin)
            {
                // A non-admin's edit is not written directly but queued as a moderated copy.
                // CreateCopyInModQueue finishes the busy state and navigates.
                CreateCopyInModQueue();
            }
            else
            {
                // An admin save syncs a deep copy, passing _newGathering to mark creation. On
                // failure the error overlay opens and the page stays put.
                var result = await DataHandler.SyncCosmosEntity(Gathering.DeepCopy(), _newGathering);
                if (!result.IsSuccess())
                {
                    HttpErrorResult = result;
                    HttpErrorHidden = false;
                    IsProcessing = false;
                    StateHasChanged();
                    return;
                }
                // Clearing _newGathering before Back makes a newly created gathering go to
                // "gatheringview/{Id}" instead of the list.
                _newGathering = false;
                IsProcessing = false;
                StateHasChanged();
                Back();
            }
        }

        private bool IsProcessing { get; set; }

        /// <summary>
        /// Stores the card's image error and opens its overlay. The overlay's close callback hides
        /// it again.
        /// </summary>
        private void ImageErrorOccurred(ImageError imageError)
        {
            ImageError = imageError;
            ImageErrorHidden = false;
            StateHasChanged();
        }
        /// <summary>
        /// The optional onClose action is kept until the error overlay closes. When none is given,
        /// OnCloseHttp becomes null and closing does nothing extra.
        /// </summary>
        private void HttpErrorOccurred(SyncRequestResponse httpResponse, Action? onClose = null)
        {
            OnCloseHttp = onClose!;
            HttpErrorResult = httpResponse;
            HttpErrorHidden = false;
            StateHasChanged();
        }
        private Action OnCloseHttp { get; set; } = null!;
        /// <summary>
        /// Runs the stored close action once, then clears it so a later error without an action
        /// does not repeat it.
        /// </summary>
        private void OnCloseHttpError()
        {
            OnCloseHttp?.Invoke();
            OnCloseHttp = null!;
            HttpErrorHidden = true;
        }
        private void OnLanguageChanged(Language language)
        {
            Language = language;
            StateHasChanged();
        }
        /// <summary>
        /// Only opens the selection overlay. Which picker appears depends on SelectedActivity's
        /// LinkedType at render time.
        /// </summary>
        private void ChangeLinkedEntityRequested()
        {
            ShowLinkedEntitySelection = true;
            StateHasChanged();
        }

        /// <summary>
        /// Sets LinkedId and CityId from the chosen location, then looks up the display city in
        /// AllCities. For a location with CityId "c1", SelectedCity becomes the city with Id "c1",
        /// or null if none matches.
        /// </summary>
        private void ChangeLocation(Location location)
        {
            if (Gathering is null)
            {
                return;
            }
            SelectedLinkedEntity = location;
            // The null checks cover a null location from the picker, which clears both ids to
            // empty strings.
            Gathering.LinkedId = SelectedLinkedEntity?.Id ?? string.Empty;
            Gathering.CityId = location?.CityId ?? string.Empty;
            SelectedCity = DataHandler.AllCities.FirstOrDefault(c => c.Id == Gathering.CityId);
            ShowLinkedEntitySelection = false;
            CheckForChanges();
        }

        private void ChangeActivity(ActivityTypeContent activity)
        {
            if (Gathering is null)
            {
                return;
            }
            SelectedActivity = activity;
            // A linked entity of one type cannot stand for another, so the selection and its ids
            // are cleared when the new activity links to a different type. CurrentLinkedType
            // starts as the loaded activity's type.
            if (SelectedActivity?.LinkedType != CurrentLinkedType)
            {
                SelectedLinkedEntity = default;
                SelectedCity = null;
                Gathering.LinkedId = string.Empty;
                Gathering.CityId = string.Empty;
                CurrentLinkedType = SelectedActivity?.LinkedType;
            }
            // An activity cleared to null stores an empty ActivityId.
            Gathering.ActivityId = SelectedActivity?.Id ?? string.Empty;
            // Both activity and outing changes make sure ImageUrls exists before the card renders
            // it.
            Gathering.ImageUrls ??= new ImageUrls();

            ShowActivitySelection = false;
            CheckForChanges();
        }

        /// <summary>
        /// The linked type the current linked entity belongs to. It changes only at load and when
        /// ChangeActivity sees a different type.
        /// </summary>
        public ActivityContentType? CurrentLinkedType { get; set; }

        private void CancelShowLinkedSelection()
        {
            ShowLinkedEntitySelection = false;
            StateHasChanged();
        }

        private void ChangeActivityRequested()
        {
            ShowActivitySelection = true;
            StateHasChanged();
        }

        private void CancelChangeActivity()
        {
            ShowActivitySelection = false;
            StateHasChanged();
        }

        /// <summary>
        /// Called from the calendar script with the selected time range. It does nothing if no
        /// instance has initialized.
        /// </summary>
        [JSInvokable]
        public static void EnableAddEventPopup(DateTime start, DateTime end)
        {
            _enableAddEventPopupEvent?.Invoke(start, end);
        }

        /// <summary>
        /// Prepares a new event covering start to end and opens the popup in add mode. The event
        /// joins the gathering only in AddEvent.
        /// </summary>
        private void EnableAdd(DateTime start, DateTime end)
        {
            IsEditEvent = false;
            GatheringEvent = new GatheringEvent()
            {
                StartTime = start,
                EndTime = end
            };
            EventPopupHidden = false;
            StateHasChanged();
        }

        /// <summary>
        /// Called from the calendar script when an existing event is clicked.
        /// </summary>
        [JSInvokable]
        public static void EnableEditEventPopup(EventItem eventItem)
        {
            _enableEditEventPopupEvent?.Invoke(eventItem);
        }

        /// <summary>
        /// Opens the popup in edit mode on the gathering's event whose Id equals the calendar
        /// item's id.
        /// </summary>
        private void EnableEdit(EventItem eventItem)
        {
            if (Gathering is null)
            {
                return;
            }
            IsEditEvent = true;
            // First throws when no event has that id, so the calendar and GatheringEvents must
            // share ids.
            GatheringEvent = Gathering.GatheringEvents.First(x => x.Id == eventItem.id);
            EventPopupHidden = false;
            StateHasChanged();
        }

        /// <summary>
        /// Called from the calendar script when an event is moved or resized.
        /// </summary>
        [JSInvokable]
        public static void EventChanged(EventItem eventItem)
        {
            _eventChangedEvent?.Invoke(eventItem);
        }

        /// <summary>
        /// Copies the calendar item's new start and end onto the matching gathering event, then
        /// rechecks for changes. Like EnableEdit, it throws if the id is unknown.
        /// </summary>
        private void Changed(EventItem eventItem)
        {
            if (Gathering is null)
            {
                return;
            }
            var gatheringEvent = Gathering.GatheringEvents.First(x => x.Id == eventItem.id);
            gatheringEvent.StartTime = eventItem.start;
            gatheringEvent.EndTime = eventItem.end;
            CheckForChanges();
        }

        /// <summary>
        /// Requests a deep link for the event's Id from "api/Gathering/eventDeepLink/" before
        /// adding the event. If that request fails, the remaining steps do not run.
        /// </summary>
        private async void AddEvent()
        {
            if (Gathering is null)
            {
                return;
            }
            GatheringEvent.DeepLink = await Http.GetStringAsync("api/Gathering/eventDeepLink/" + GatheringEvent.Id);
            Gathering.GatheringEvents.Add(GatheringEvent);
            // Adding the event on the client calendar keeps it in step with GatheringEvents
            // without rebuilding it.
            await JSRuntime.InvokeVoidAsync("EventCalendar.addCalendarEvent", GatheringEvent);
            // A fresh GatheringEvent is used so a later add does not reuse the event that was just
            // added.
            GatheringEvent = new GatheringEvent();
            EventPopupHidden = true;
            CheckForChanges();
        }

        /// <summary>
        /// Refreshes the calendar after an edit by destroying and reinitializing it from the whole
        /// Gathering.
        /// </summary>
        private async void UpdateEvent()
        {
            await JSRuntime.InvokeVoidAsync("EventCalendar.destroyCalendar");
            await JSRuntime.InvokeVoidAsync("EventCalendar.InitCalendar", Gathering);
            EventPopupHidden = true;
            CheckForChanges();
        }

        /// <summary>
        /// Removes the popup's event from the gathering, then from the calendar by its Id.
        /// </summary>
        private async void RemoveEvent()
        {
            if (Gathering is null)
            {
                return;
            }
            Gathering.GatheringEvents.Remove(GatheringEvent);
            await JSRuntime.InvokeVoidAsync("EventCalendar.removeCalendarEvent", GatheringEvent.Id);
            EventPopupHidden = true;
            CheckForChanges();
        }

        /// <summary>
        /// Only toggles the confirmation overlay; deletion happens in SendToGarbage.
        /// </summary>
        private void ShowDeletePopup()
        {
            DeletePopupHidden = false;
        }

        private void HideDeletePopup()
        {
            DeletePopupHidden = true;
        }

        /// <summary>
        /// With a selected city named "Lyon", the header is the localized Location text followed by
        /// " [Lyon]"; without a city it is the Location text alone.
        /// </summary>
        private string LocationHeader => SelectedCity is not null
            ? $"{GeneralLocalization.Location} [{SelectedCity.Name}]"
            : GeneralLocalization.Location;

        private string OutingHeader => GeneralLocalization.Outing;
        /// <summary>
        /// Sets HasEdited by comparing the gathering's current JSON with the stored snapshot. An
        /// edit that is undone again gives identical JSON and disables saving.
        /// </summary>
        public void CheckForChanges()
        {
            if (Gathering is null)
            {
                return;
            }
            var updatedGathering = Gathering.ToJson();
            HasEdited = updatedGathering != _initialGathering;
            StateHasChanged();
        }

        public async void SendToGarbage()
        {
            if (Gathering is null)
            {
                return;
            }
            // A moderated copy is sent to the bin by the hosting page, as the other editors do.
            if (!string.IsNullOrEmpty(ModeratedId))
            {
                await GarbageEntity.InvokeAsync();
                return;
            }
            // On failure it closes the confirmation and shows the error. On success it leaves for
            // the gatherings list, because the edited gathering is gone.
            var result = await DataHandler.GarbageCosmosEntity(Gathering);
            if (!result.IsSuccess())
            {
                HideDeletePopup();
                HttpErrorResult = result;
                HttpErrorHidden = false;
                StateHasChanged();
                return;
            }
            Navigation.NavigateTo("gatherings");
        }
        public bool HasEdited { get; set; }

        /// <summary>
        /// Outings carry no city, so the city selection and CityId are cleared while LinkedId takes
        /// the outing's Id.
        /// </summary>
        private void ChangeOuting(Outing outing)
        {
            if (Gathering is null)
            {
                return;
            }

            SelectedLinkedEntity = outing;
            SelectedCity = null;
            Gathering.CityId = string.Empty;
            Gathering.LinkedId = SelectedLinkedEntity.Id;
            Gathering.ImageUrls ??= new ImageUrls();
            ShowLinkedEntitySelection = false;
            CheckForChanges();
        }

        /// <summary>
        /// Sends a deep copy into the moderation queue. On success it moves to "moderatededit/{id}"
        /// using the Id of the returned moderated entity; on failure it shows the error and stays.
        /// </summary>
        private async void CreateCopyInModQueue()
        {
            if (Gathering is null)
            {
                return;
            }
            IsProcessing = true;
            var result = await DataHandler.MakeModeratedCopy(Gathering.DeepCopy());

            if (!result.IsSuccess())
            {
                HttpErrorResult = result;
                HttpErrorHidden = false;
                IsProcessing = false;
                StateHasChanged();
                return;
            }

            ModeratedId = result.ModeratedEntity.Id;
            IsProcessing = false;
            StateHasChanged();
            Navigation.NavigateTo("moderatededit/" + ModeratedId);
        }

        /// <summary>
        /// Stores the team chosen in the admin-only team card and rechecks for changes.
        /// </summary>
        private void TeamChanged(string team)
        {
            if (Gathering is null)
            {
                return;
            }

            Gathering.Team = team;
            CheckForChanges();
        }
    }
}
