/*
 * Renders and runs an editor page for one business location, used to create a new listing, edit an
 * existing one, or act inside a moderation flow where a parent supplies the listing and the save
 * and delete callbacks. OnInitializedAsync loads the shared data, then chooses between a supplied
 * Business, a blank new one, or a deep copy fetched by id, and stores a JSON snapshot of the
 * fetched copy. Edits made through child cards and the admin-only section report back through
 * CheckForChanges, which compares against that snapshot and the pending city dictionaries to
 * enable saving. SaveAndReturn then either hands off to the parent, queues a moderated copy for
 * non-admins, or syncs the listing and its city links directly before navigating back.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Net;
using Culture_Models.Models;
using SolbeVan.Client.Handlers;
using SolbeVan.Client.Interfaces;
using SolbeVan.Client.Shared;
using static SolbeVan.Client.Handlers.SharedConstants;

namespace SolbeVan.Client.Pages
{
    /// <summary>
    /// Page component that builds its markup in code; the routes let it open blank, by business id,
    /// or nested under an outing, which changes where Back navigates.
    /// </summary>
    [Authorize]
    [Route("/businessadd")]
    [Route("/businessedit")]
    [Route("/businessedit/{BusinessId}")]
    [Route("/outingedit/{OutingId}/businessedit/{BusinessId}")]
    public class BusinessLocationEdit : LayoutComponentBase, IEditPage
    {
        private IDisposable _navRegistration;
        private bool _newBusiness;

        [Inject] private NavigationManager Navigation { get; set; }
        [Inject] private DataBaseHandler DataHandler { get; set; }
        [Parameter] public string BusinessId { get; set; }
        /// <summary>
        /// Deep copies of the cities linked to this listing, so toggling links or favorites never
        /// alters the instances held in DataHandler.AllCities.
        /// </summary>
        private List<City> CurrentCities { get; set; } = new();
        /// <summary>
        /// Cities changed in this session that still need writing back, keyed by city id; a
        /// non-empty AddedCities or RemovedCities counts as an edit even when the listing JSON is
        /// unchanged.
        /// </summary>
        private Dictionary<string, City> AddedCities { get; set; } = new();
        private Dictionary<string, City> RemovedCities { get; set; } = new();
        private List<City> AllCities { get; set; } = new();
        private List<AdditionalContent> AdditionalContent { get; set; } = new();
        /// <summary>
        /// JSON of the listing as fetched; it stays empty for new listings and for a listing passed
        /// in as a parameter, so the first CheckForChanges in those cases always reports an edit.
        /// </summary>
        private string _initialBusiness = string.Empty;
        [Parameter] public string OutingId { get; set; }
        public bool HttpErrorHidden { get; set; } = true;
        public bool ImageErrorHidden { get; set; } = true;
        private bool DeletePopupHidden { get; set; } = true;

        /// <summary>
        /// Sequence numbers are fixed literals for each call site, as Blazor's diffing expects.
        /// Each title branch uses its own numbers, and the loop repeats 59–66 for every item.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Each title branch has its own sequence numbers, so switching from add to edit after
            // the first save is diffed as a different subtree.
            if (_newBusiness)
            {
                builder.OpenComponent<PageTitle>(0);
                builder.AddAttribute(1, "ChildContent",
                    (RenderFragment)(title => title.AddContent(2, Localization.GeneralLocalization.BusinessAdd)));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<PageTitle>(3);
                builder.AddAttribute(4, "ChildContent",
                    (RenderFragment)(title => title.AddContent(5, Localization.GeneralLocalization.BusinessEdit)));
                builder.CloseComponent();
            }

            // Until Business is set, only the loader and the three dialogs render; this also
            // covers an unauthenticated user and an id that was not found.
            if (Business != null)
            {
                builder.OpenElement(6, "div");
                builder.AddAttribute(7, "class", "mainView");

                builder.OpenComponent<MobileEditTopBar>(8);
                builder.AddAttribute(9, "IsProcessing", IsProcessing);
                builder.AddAttribute(10, "SaveButtonEnabled", HasEdited);
                builder.AddAttribute(11, "HideDeleteButton", _newBusiness);
                builder.AddAttribute(12, "Back", EventCallback.Factory.Create(this, Back));
                builder.AddAttribute(13, "Save", EventCallback.Factory.Create(this, SaveAndReturn));
                builder.AddAttribute(14, "Remove", EventCallback.Factory.Create(this, ShowDeletePopup));
                builder.AddAttribute(15, "ForceDelete", Business.IsGarbage);
                builder.CloseComponent();

                builder.OpenElement(17, "div");
                builder.AddAttribute(18, "class", "list-spacer viewVertical viewPage");

                builder.OpenComponent<DesktopEditBar>(19);
                builder.AddAttribute(20, "IsProcessing", IsProcessing);
                builder.AddAttribute(21, "SaveButtonEnabled", HasEdited);
                builder.AddAttribute(22, "HideDeleteButton", _newBusiness);
                builder.AddAttribute(23, "Back", EventCallback.Factory.Create(this, Back));
                builder.AddAttribute(24, "Save", EventCallback.Factory.Create(this, SaveAndReturn));
                builder.AddAttribute(25, "SaveAs", EventCallback.Factory.Create(this, SaveAs));
                builder.AddAttribute(26, "Remove", EventCallback.Factory.Create(this, ShowDeletePopup));
                builder.AddAttribute(27, "ForceDelete", Business.IsGarbage);
                builder.CloseComponent();

                builder.AddContent(29, HeaderContent);

                builder.OpenElement(31, "div");
                builder.AddAttribute(32, "class", "cardView");
                builder.OpenComponent<BusinessCard>(33);
                builder.AddAttribute(34, "Business", Business);
                builder.AddAttribute(35, "ImageErrorOccurred", (Action<ImageError>)ImageErrorOccurred);
                builder.AddAttribute(36, "HttpErrorOccurred", (Action<SyncRequestResponse, Action>)HttpErrorOccurred);
                builder.AddAttribute(37, "Page", PageType.BusinessEdit);
                builder.AddAttribute(38, "Language", Language);
                builder.AddAttribute(39, "LanguageChanged", (Action<Language>)LanguageChanged);
                builder.AddAttribute(40, "ChangeCallback", EventCallback.Factory.Create(this, CheckForChanges));
                builder.CloseComponent();
                builder.CloseElement();

                builder.OpenElement(42, "div");
                builder.AddAttribute(43, "class", "verticalGroup");
                builder.OpenElement(44, "div");
                builder.AddAttribute(45, "class", "horizontalGroupSpaceBetween");
                builder.OpenElement(46, "h2");
                builder.AddAttribute(47, "class", "pageHeading");
                builder.AddContent(48, Localization.GeneralLocalization.Items);
                builder.CloseElement();
                builder.OpenElement(50, "button");
                builder.AddAttribute(51, "class", "button regular primary");
                builder.AddAttribute(52, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NewItem));
                builder.AddContent(53, Localization.GeneralLocalization.NewItem);
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(55, "div");
                builder.AddAttribute(56, "class", "subList-vertical largePadding");
                builder.OpenElement(57, "div");
                builder.AddAttribute(58, "class", "cardList");
                foreach (LocationItem item in Business.Items)
                {
                    builder.OpenComponent<BusinessItemCard>(59);
                    builder.AddAttribute(60, "Item", item);
                    builder.AddAttribute(61, "Language", Language);
                    builder.AddAttribute(62, "ImageErrorOccurred", (Action<ImageError>)ImageErrorOccurred);
                    builder.AddAttribute(63, "HttpErrorOccurred", (Action<SyncRequestResponse, Action>)HttpErrorOccurred);
                    builder.AddAttribute(64, "RemoveItem", (Action<string>)RemoveItemFromItems);
                    builder.AddAttribute(65, "Editable", true);
                    builder.AddAttribute(66, "ChangeCallback", EventCallback.Factory.Create(this, CheckForChanges));
                    builder.CloseComponent();
                }
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                // The developer section renders only for the Admin policy; the city and category
                // lists it shows are filled in OnInitializedAsync only when DataHandler.IsAdmin is
                // true.
                builder.OpenComponent<AuthorizeView>(67);
                builder.AddAttribute(68, "Policy", "Admin");
                builder.AddAttribute(69, "Authorized",
                    (RenderFragment<AuthenticationState>)(developer => developerBuilder =>
                    {
                        developerBuilder.OpenElement(70, "div");
                        developerBuilder.AddAttribute(71, "class", "verticalGroup tinyGap");
                        developerBuilder.OpenElement(72, "h2");
                        developerBuilder.AddAttribute(73, "class", "pageHeading");
                        developerBuilder.AddContent(74, Localization.GeneralLocalization.Developer);
                        developerBuilder.CloseElement();

                        developerBuilder.OpenElement(76, "div");
                        developerBuilder.AddAttribute(77, "class", "viewHorizontal");

                        developerBuilder.OpenComponent<ActiveSettings>(78);
                        developerBuilder.AddAttribute(79, "Activatable", Business);
                        developerBuilder.AddAttribute(80, "CheckForChanges", EventCallback.Factory.Create(this, CheckForChanges));
                        developerBuilder.AddAttribute(81, "Editable", true);
                        developerBuilder.CloseComponent();

                        developerBuilder.OpenComponent<GpsPositionCard>(83);
                        developerBuilder.AddAttribute(84, "GpsData", Business.GpsData);
                        developerBuilder.AddAttribute(85, "Editable", true);
                        developerBuilder.AddAttribute(86, "GpsDataEdited", EventCallback.Factory.Create(this, CheckForChanges));
                        developerBuilder.CloseComponent();

                        developerBuilder.OpenComponent<ListCard<City>>(88);
                        developerBuilder.AddAttribute(89, "Editable", true);
                        developerBuilder.AddAttribute(90, "Header", Localization.GeneralLocalization.Cities);
                        // A fresh list is passed on each render, so the card never holds a
                        // reference to CurrentCities itself.
                        developerBuilder.AddAttribute(91, "Items", CurrentCities.ToList());
                        developerBuilder.AddAttribute(92, "ShowFavorites", true);
                        developerBuilder.AddAttribute(93, "GetIsFavorited", (Func<City, bool>)GetIsFavorite);
                        developerBuilder.AddAttribute(94, "FavoriteItemRequested", (Action<City>)FavoriteItemRequested);
                        developerBuilder.AddAttribute(95, "GetItemName", (Func<City, string>)GetCityName);
                        developerBuilder.AddAttribute(96, "AddItemRequested", (Action)AddCityRequested);
                        developerBuilder.AddAttribute(97, "RemoveItemRequested", (Action<City>)RemoveCity);
                        developerBuilder.CloseComponent();

                        developerBuilder.OpenComponent<ListCard<string>>(99);
                        developerBuilder.AddAttribute(100, "Editable", true);
                        developerBuilder.AddAttribute(101, "Header", Localization.GeneralLocalization.Categories);
                        developerBuilder.AddAttribute(102, "Items", Business.Headings);
                        developerBuilder.AddAttribute(103, "GetItemName", (Func<string, string>)GetHeadingName);
                        developerBuilder.AddAttribute(104, "AddItemRequested", (Action)AddAdditionalContentRequested);
                        developerBuilder.AddAttribute(105, "RemoveItemRequested", (Action<string>)RemoveAdditionalContentRequested);
                        developerBuilder.CloseComponent();

                        developerBuilder.OpenComponent<TeamSelectionCard>(107);
                        developerBuilder.AddAttribute(108, "Editable", true);
                        developerBuilder.AddAttribute(109, "TeamId", Business.Team);
                        developerBuilder.AddAttribute(110, "TeamChanged", (Action<string>)TeamChanged);
                        developerBuilder.CloseComponent();

                        developerBuilder.CloseElement();
                        developerBuilder.CloseElement();

                        // The selection dialogs are shown and hidden by flags that
                        // AddCityRequested, AddAdditionalContentRequested and their complete or
                        // cancel handlers toggle.
                        if (ShowCitySelection)
                        {
                            developerBuilder.OpenComponent<CosmosEntitySelection<City>>(111);
                            developerBuilder.AddAttribute(112, "SelectableObjects", AllCities);
                            // string.Contains is ordinal and case-sensitive, so searching "ber"
                            // does not match a city named "Berlin".
                            developerBuilder.AddAttribute(113, "Filter", (Func<List<City>, string, List<City>>)(
                                (list, searchTerm) => list.Where(l => l.Name.Contains(searchTerm)).ToList()));
                            developerBuilder.AddAttribute(114, "Header", Localization.GeneralLocalization.CitySelect);
                            developerBuilder.AddAttribute(115, "GetName", (Func<City, string>)(city => city.Name));
                            developerBuilder.AddAttribute(116, "Selected", (Action<City>)AddCityComplete);
                            developerBuilder.AddAttribute(117, "Canceled", (Action)AddCityCanceled);
                            developerBuilder.CloseComponent();
                        }

                        if (ShowContentSelection)
                        {
                            developerBuilder.OpenComponent<CosmosEntitySelection<AdditionalContent>>(118);
                            developerBuilder.AddAttribute(119, "SelectableObjects", AdditionalContent);
                            developerBuilder.AddAttribute(120, "Filter", (Func<List<AdditionalContent>, string, List<AdditionalContent>>)(
                                (list, searchTerm) => list.Where(l => l.NameLoc.AnyContains(searchTerm)).ToList()));
                            developerBuilder.AddAttribute(121, "Header", Localization.GeneralLocalization.CategorySelect);
                            developerBuilder.AddAttribute(122, "GetName", (Func<AdditionalContent, string>)(
                                content => LanguageExtensions.Get(content.NameLoc, Language)));
                            developerBuilder.AddAttribute(123, "Selected", (Action<AdditionalContent>)AddAdditionalContent);
                            developerBuilder.AddAttribute(124, "Canceled", (Action)AddContentCanceled);
                            developerBuilder.CloseComponent();
                        }
                    }));
                builder.CloseComponent();

                builder.AddContent(126, TailContent);
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenComponent<Loader>(127);
                builder.CloseComponent();
            }

            // The three dialogs always render and are driven by their hidden flags, so an error
            // can show even when Business is null and the loader is on screen.
            builder.OpenComponent<HttpError>(128);
            builder.AddAttribute(129, "ErrorHidden", HttpErrorHidden);
            builder.AddAttribute(130, "HttpResponseMessage", HttpErrorResult);
            builder.AddAttribute(131, "CloseCallback", EventCallback.Factory.Create<MouseEventArgs>(this, OnCloseHttpError));
            builder.CloseComponent();

            builder.OpenComponent<ImageUploadError>(133);
            builder.AddAttribute(134, "ErrorHidden", ImageErrorHidden);
            builder.AddAttribute(135, "ImageError", ImageError);
            builder.AddAttribute(136, "CloseCallback", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
            {
                ImageErrorHidden = true;
            }));
            builder.CloseComponent();

            builder.OpenComponent<DeletePopup>(138);
            builder.AddAttribute(139, "Hidden", DeletePopupHidden);
            builder.AddAttribute(140, "CloseCallback", EventCallback.Factory.Create(this, HideDeletePopup));
            builder.AddAttribute(141, "Delete", EventCallback.Factory.Create(this, SendToGarbage));
            // The delete dialog shows the name in the current language, or null while nothing is
            // loaded.
            builder.AddAttribute(142, "Name", Business == null ? null : LanguageExtensions.Get(Business.NameLoc, Language));
            builder.CloseComponent();
        }
        
        protected override async Task OnInitializedAsync()
        {
            // An unauthenticated user leaves Business null, so the page keeps showing the loader.
            if (!await DataHandler.IsUserAuthenticated())
                return;
            
            Language = await DataHandler.GetPrefferedLanguage();

            
            // Listings, additional content, all cities and teams are loaded before any lookup,
            // because GetBusinessById and the admin lists below read from that data.
            await DataHandler.Load(CosmosEntityType.BusinessSiteLocation, CosmosEntityType.AdditionalContent,
                CosmosEntityType.AllCity, CosmosEntityType.Team);
            // A listing supplied by a parent is used as is with no snapshot, and BusinessId is
            // synced to its id.
            if (Business != null)
                BusinessId = Business.Id;
            else if (string.IsNullOrEmpty(BusinessId))
            {
                // A blank listing is registered with its creator and marked new, which hides the
                // delete buttons and makes Back return to the listings page.
                Business = new BusinessLocation();
                DataHandler.RegisterCreator(Business);
                _newBusiness = true;
            }
            else
            {
                BusinessLocation business = await DataHandler.GetBusinessById(BusinessId);
                if (business != null)
                {
                    // The snapshot comes from the fetched object while edits go to a deep copy, so
                    // CheckForChanges can compare the two as JSON.
                    _initialBusiness = business.ToJson();
                    Business = business.DeepCopy();
                }
                else
                {
                    // Business stays null here, so the error dialog shows over the loader and the
                    // admin setup below is skipped.
                    HttpErrorOccurred(new SyncRequestResponse(false, HttpStatusCode.NotFound,
                        Localization.GeneralLocalization.IdNotFoundError));
                    return;
                }
            }

            if (DataHandler.IsAdmin)
            {
                AdditionalContent = DataHandler.AllAdditionalContent
                    .Where(a => a.Type == AdditionalContentType.LocationHeadings).ToList();
                AllCities = DataHandler.AllCities;
                // A city counts as linked when any entry in its Experiences has this listing's id;
                // each match is deep-copied before it is edited.
                CurrentCities = DataHandler.AllCities.Where(c => c.Experiences?.Any(e => e.Id == Business.Id) == true).Select(c => c.DeepCopy()).ToList();
                
                RemovedCities = new Dictionary<string, City>();
                AddedCities = new Dictionary<string, City>();
            }
        }
        
        /// <summary>
        /// Callers do not await this async void method; IsProcessing drives the busy state of the
        /// edit bars until it finishes.
        /// </summary>
        public async void SaveAndReturn()
        {
            if (Business == null)
                return;
            IsProcessing = true;
            
            // In a moderation flow the parent does the saving through SaveEntity, and this page
            // only clears its busy state.
            if (!string.IsNullOrEmpty(ModeratedId))
            {
                await SaveEntity.InvokeAsync();
                IsProcessing = false;
                StateHasChanged();
                return;
            }
            // A non-admin's changes go to the moderation queue as a copy instead of being written
            // directly.
            if (!DataHandler.IsAdmin)
            {
                CreateCopyInModQueue();
                return;
            }

            // A deep copy is synced so the object being edited is never the one being sent; on
            // failure the error dialog opens and the page stays put.
            SyncRequestResponse result = await DataHandler.SyncCosmosEntity(Business.DeepCopy(), _newBusiness);
                
            if (!result.IsSuccess())
            {
                HttpErrorResult = result;
                HttpErrorHidden = false;
                IsProcessing = false;
                StateHasChanged();
                return;
            }

            // Once the listing exists, a later save updates it instead of creating it again.
            _newBusiness = false;
                
            if (DataHandler.IsAdmin)
            {
                // Added and removed cities are written in one call as fresh copies, and the
                // dictionaries are cleared only after that call succeeds, so a failed write keeps
                // them for the next try.
                SyncRequestResponse citiesSaved = await
                    DataHandler.UpdateCities(AddedCities.Values.Concat(RemovedCities.Values)
                        .Select(c => c.DeepCopy()));
                if (!citiesSaved.IsSuccess())
                {
                    HttpErrorResult = citiesSaved;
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

        [Parameter] public string ModeratedId { get; set; }
        
        /// <summary>
        /// Chooses where to go: the moderation list in a moderation flow, the listing index for a
        /// new or missing listing, otherwise the outing editor when OutingId is set or the
        /// listing's own view page.
        /// </summary>
        public void Back()
        {
            if (!string.IsNullOrEmpty(ModeratedId))
            {
                Navigation.NavigateTo("moderated");
                return;
            }
            if (_newBusiness || Business == null)
            {
                Navigation.NavigateTo("businesses");
                return;
            }
            if (string.IsNullOrEmpty(OutingId))
                Navigation.NavigateTo("businessview/" + Business.Id);
            else
                Navigation.NavigateTo("outingedit/" + OutingId);
        }


        private string GetHeadingName(string headingId)
        {
            // Falls back to the raw id when no loaded heading has that id, so an unknown category
            // still shows something.
            return AdditionalContent.FirstOrDefault(h => h.Id == headingId)?.Name ?? headingId;
        }
        
        private string GetCityName(City city) => city.Name;
        
        private void AddCityComplete(City city)
        {
            // A city already in the list is ignored, so it never holds two links to the same
            // listing. A city removed earlier in this session can be added again.
            if (Business == null || CurrentCities.Any(c => c.Id == city.Id))
                return;

            // Reusing the instance from RemovedCities brings back the very copy whose link was
            // removed, so it is not tracked twice; otherwise the selected city, which comes from
            // the shared AllCities list, is deep-copied before being changed.
            if (!RemovedCities.Remove(city.Id, out City addedCity))
                addedCity = city.DeepCopy();
                    
            addedCity.Experiences ??= new List<CityItem>();

            // The new link always starts unfeatured.
            addedCity.Experiences.Add(new CityItem{Id = Business.Id, IsFeatured = false});
            
            CurrentCities.Add(addedCity);
            AddedCities.Add(addedCity.Id, addedCity);
            
            // This handler arrives as a plain Action rather than an EventCallback, so the
            // re-render comes from CheckForChanges.
            ShowCitySelection = false;
            CheckForChanges();
        }

        /// <summary>
        /// Plain Action handlers get no automatic re-render from Blazor, so these dialog toggles
        /// call StateHasChanged themselves.
        /// </summary>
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
            // Removing an id that is not in Headings leaves it unchanged, but the change check
            // still runs.
            Business?.Headings.Remove(headingId);
            CheckForChanges();
        }

        private void RemoveCity(City city)
        {
            if (Business == null)
                return;
            
            // The link is removed from the instance passed in, which is then kept in RemovedCities
            // (and no longer in AddedCities) for writing back. A city not linked to this listing is
            // left alone.
            CityItem item = city.Experiences?.FirstOrDefault(e => e.Id == Business.Id);
            if (item == null || city.Experiences == null)
                return;
                
            // The city passed in is the same instance held in CurrentCities, since the card
            // receives a list of those instances, so this removal changes the tracked copy.
            city.Experiences.Remove(item);
                
            CurrentCities.Remove(city);
            AddedCities.Remove(city.Id);
            RemovedCities[city.Id] = city;
            CheckForChanges();
        }

        private void AddAdditionalContent(AdditionalContent content)
        {
            if (Business == null)
                return;

            // A category already on the listing is ignored and the dialog stays open.
            if (Business.Headings.Any(h => h == content.Id))
                return;
            
            Business.Headings.Add(content.Id);
            ShowContentSelection = false;
            CheckForChanges();
        }
        
        private void AddContentCanceled()
        {
            ShowContentSelection = false;
            StateHasChanged();
        }

        private bool GetIsFavorite(City city)
        {
            // Reads the featured flag of this listing's entry in the city; a city with no such
            // entry reads as not favorited.
            return city.Experiences?.FirstOrDefault(c => c.Id == Business?.Id)?.IsFeatured ?? false;
        }

        private void FavoriteItemRequested(City city)
        {
            if (Business == null)
                return;
            
            // The first favorite toggle on a city copies it, tracks the copy in AddedCities and
            // swaps it into CurrentCities, so the list shows the instance that will be saved.
            if (!AddedCities.TryGetValue(city.Id, out City cityCopy))
            {
                cityCopy = city.DeepCopy();
                AddedCities.Add(cityCopy.Id, cityCopy);
                
                int i = CurrentCities.IndexOf(city);
                if(i >= 0)
                    CurrentCities[i] = cityCopy;
            }

            // A city without an entry for this listing is still tracked but not toggled.
            if ((cityCopy.Experiences?.FirstOrDefault(c => c.Id == Business.Id)) == null)
                return;
            
            // The flag flips, so two toggles return it to its first value; the city stays in
            // AddedCities, so HasEdited stays true.
            cityCopy.Experiences.First(c => c.Id == Business.Id).IsFeatured =
                !cityCopy.Experiences.First(c => c.Id == Business.Id).IsFeatured;
            CheckForChanges();
        }


        private bool IsProcessing { get; set; } = false;
        SyncRequestResponse HttpErrorResult { get; set; }
        ImageError ImageError { get; set; } = null;


        private bool HasEdited { get; set; }

        private void ImageErrorOccurred(ImageError imageError)
        {
            ImageError = imageError;
            ImageErrorHidden = false;
            StateHasChanged();
        }

        void HttpErrorOccurred(SyncRequestResponse httpResponse, Action onClose = null)
        {
            // A child can pass an action to run when the user closes the error dialog; it is run
            // once and then cleared in OnCloseHttpError.
            OnCloseHttp = onClose;
            HttpErrorResult = httpResponse;
            HttpErrorHidden = false;
            StateHasChanged();
        }

        private Action OnCloseHttp { get; set; } = null;
        
        private void OnCloseHttpError()
        {
            OnCloseHttp?.Invoke();
            OnCloseHttp = null;
            HttpErrorHidden = true;
        }

        /// <summary>
        /// Listing changes show up in the JSON compare, while city link changes live outside
        /// Business and are counted through the two dictionaries.
        /// </summary>
        public void CheckForChanges()
        {
            if (Business == null)
                return;
            string current = Business.ToJson();
            HasEdited = (_initialBusiness != current) || AddedCities.Count > 0 || RemovedCities.Count > 0;
            StateHasChanged();
        }

        /// <summary>
        /// Invoked through EventCallbacks created on this component, so Blazor re-renders after
        /// each call without an explicit StateHasChanged.
        /// </summary>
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
        private void TeamChanged(string id)
        {
            if (Business == null)
                return;
            // A null team id is stored as an empty string.
            Business.Team = id ?? "";
            CheckForChanges();
        }
        public async void SendToGarbage()
        {
            if (Business == null)
                return;
            // Outside moderation the listing itself is marked as garbage and the page returns to
            // the index; in moderation the parent handles the delete through GarbageEntity.
            if (string.IsNullOrEmpty(ModeratedId))
            {
                SyncRequestResponse result = await DataHandler.GarbageCosmosEntity(Business);
                if (!result.IsSuccess())
                {
                    // The delete dialog is closed first so the error dialog is not left underneath
                    // it.
                    HideDeletePopup();
                    HttpErrorResult = result;
                    HttpErrorHidden = false;
                    StateHasChanged();
                    return;
                }
                Navigation.NavigateTo("businesses");
            }
            else
            {
                await GarbageEntity.InvokeAsync();
            }    
        }

        [Parameter] public RenderFragment HeaderContent { get; set; }
        [Parameter] public RenderFragment TailContent { get; set; }
        [Parameter] public BusinessLocation Business { get; set; }
        [Parameter] public EventCallback SaveEntity { get; set; }
        [Parameter] public EventCallback GarbageEntity { get; set; }

        private Language Language { get; set; }
        private bool ShowCitySelection { get; set; } = false;
        private bool ShowContentSelection { get; set; } = false;

        private void SaveAs()
        {
            if (Business == null)
                return;
            // A new Guid makes the save write a separate listing; each localized name gets the
            // duplicated marker and today's date in the current culture's short date pattern
            // appended, and the copy starts inactive.
            Business.Id = Guid.NewGuid().ToString();
            foreach (Language lang in Business.NameLoc.Keys)
                Business.NameLoc[lang] += $"[{Localization.GeneralLocalization.Duplicated} {DateTime.Today:d}]";
            Business.IsActive = false;
            SaveAndReturn();
        }

        private async void CreateCopyInModQueue()
        {
            if (Business == null)
                return;
            
            IsProcessing = true;
            // On success the page moves to the moderation editor for the new moderated entity,
            // using the id returned by the queue.
            ModeratedSyncResponse result = await DataHandler.MakeModeratedCopy(Business.DeepCopy());
                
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

        private void RemoveItemFromItems(string id)
        {
            // FindIndex gives -1 when no item matches, and the null-conditional gives -1 when
            // Business is null, so both cases return early.
            int index = Business?.Items.FindIndex(i => i.Id == id) ?? -1;
            if (index < 0 || Business == null)
                return;
            Business.Items.RemoveAt(index);
            CheckForChanges();
        }

        private void NewItem()
        {
            // The click comes through an EventCallback, so the new blank item card appears on the
            // re-render that follows.
            Business?.Items.Add(new LocationItem());
        }
    }
}
