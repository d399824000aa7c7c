/*
 * Shows one city's details to users who pass the Admin policy, and reaches the city through an
 * optional id in the route. OnInitializedAsync loads data through the injected DataBaseHandler and
 * fills City and the three lookup lists. BuildRenderTree reads that state: it shows a loader until
 * City is set, then the city card, activation settings and four item lists. The lists get their
 * labels from the name helpers, which search the lookup lists. A failed lookup goes through
 * HttpErrorOccurred, which sets the fields that the HttpError component at the bottom of the tree
 * reads.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Culture_Models.Models;
using SolbeVan.Client.Shared;
using System.Linq;
using SolbeVan.Client.Handlers;
using System.Net.Http;
using Microsoft.Extensions.Localization;
using SolbeVan.Client.Localization;
using Microsoft.AspNetCore.Components.Authorization;

namespace SolbeVan.Client.Pages {
    /// <summary>
    /// Both routes reach the same component; with a bare /cityview, CityId stays null and no city
    /// is looked up.
    /// </summary>
    [Authorize]
    [Route("/cityview")]
    [Route("/cityview/{CityId}")]
    public class CityView : ComponentBase{

        /// <summary>
        /// Filled from the {CityId} route segment and used only once, during initialization.
        /// </summary>
        [Parameter]
        public string CityId { get; set; }

        [Inject]
        private NavigationManager Navigation { get; set; }
        [Inject]
        private DataBaseHandler DataHandler { get; set; }

        private City City { get; set; }
        /// <summary>
        /// These start as empty lists, so the name helpers can search them safely; only admins get
        /// them replaced with the handler's full collections.
        /// </summary>
        private List<Experience> Experiences { get; set; } = new();
        private List<Outing> Outings { get; set; } = new();
        private List<Sound> Sounds { get; set; } = new();

        private Language Language { get; set; }

        /// <summary>
        /// Starts hidden, so the error panel stays out of view until HttpErrorOccurred sets this to
        /// false.
        /// </summary>
        private bool HttpErrorHidden { get; set; } = true;
        private SharedConstants.SyncRequestResponse HttpErrorResult { get; set; }

        /// <summary>
        /// The render tree is written by hand, and each sequence number is a fixed literal tied to
        /// its place in the code. Blazor's diffing compares these numbers, so they must stay
        /// constant and rise through the method rather than be computed.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder) {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => {
                title.AddContent(2, GeneralLocalization.CityView);
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\n\n");

            // Everything except the HttpError panel sits inside this Admin-policy view, so users
            // who fail the policy only see NotAuthorizedView.
            builder.OpenComponent<AuthorizeView>(4);
            builder.AddAttribute(5, "Policy", "Admin");
            builder.AddAttribute(6, "Authorized", (RenderFragment<AuthenticationState>)(context => content => {
                // City is only set after a successful lookup, so a missing or unknown id leaves
                // the loader branch showing below.
                if (City != null) {
                    content.OpenElement(7, "div");
                    content.AddAttribute(8, "class", "mainView");

                    content.OpenComponent<MobileViewTopBar>(9);
                    // Passing this as the receiver makes the component re-render after Back runs.
                    content.AddAttribute(10, "OnClose", EventCallback.Factory.Create(this, Back));
                    content.CloseComponent();
                    content.AddMarkupContent(11, "\n                ");

                    content.OpenElement(12, "div");
                    content.AddAttribute(13, "class", "list-spacer viewVertical");

                    content.OpenComponent<DesktopViewTopBar>(14);
                    content.AddAttribute(15, "OnClose", EventCallback.Factory.Create(this, Back));
                    content.CloseComponent();
                    content.AddMarkupContent(16, "\n                    ");

                    content.OpenElement(17, "div");
                    content.AddAttribute(18, "class", "cardView");
                    content.OpenComponent<CityCard>(19);
                    content.AddAttribute(20, "City", City);
                    content.AddAttribute(21, "Page", SharedConstants.PageType.CityView);
                    content.CloseComponent();
                    content.CloseElement();
                    content.AddMarkupContent(22, "\n                    ");

                    // This nested view checks the same policy as the outer one, so inside this
                    // branch it always grants access; the settings panel gets the city as its
                    // activatable item with editing turned off.
                    content.OpenComponent<AuthorizeView>(23);
                    content.AddAttribute(24, "Policy", "Admin");
                    content.AddAttribute(25, "Authorized", (RenderFragment<AuthenticationState>)(activate => settings => {
                        settings.OpenComponent<ActiveSettings>(26);
                        settings.AddAttribute(27, "Activatable", City);
                        settings.AddAttribute(28, "Editable", false);
                        settings.CloseComponent();
                    }));
                    content.CloseComponent();
                    content.AddMarkupContent(29, "\n                    ");

                    content.OpenComponent<AuthorizeView>(30);
                    content.AddAttribute(31, "Policy", "Admin");
                    content.AddAttribute(32, "Authorized", (RenderFragment<AuthenticationState>)(developer => lists => {
                        lists.OpenElement(33, "div");
                        lists.AddAttribute(34, "class", "verticalGroup tinyGap");

                        lists.OpenElement(35, "h1");
                        lists.AddContent(36, GeneralLocalization.Developer);
                        lists.CloseElement();
                        lists.AddMarkupContent(37, "\n                                ");

                        lists.OpenElement(38, "div");
                        lists.AddAttribute(39, "class", "viewHorizontal");

                        // Each list is passed its own name resolver, and each resolver searches a
                        // different lookup list. The same favorite test is shared by all of them
                        // and reads the item's IsFeatured flag.
                        lists.OpenComponent<ListCard<CityItem>>(40);
                        lists.AddAttribute(41, "Header", GeneralLocalization.Experiences);
                        lists.AddAttribute(42, "Items", City.Experiences);
                        lists.AddAttribute(43, "ShowFavorites", true);
                        lists.AddAttribute(44, "GetIsFavorited", (Func<CityItem, bool>)GetIsFavorited);
                        lists.AddAttribute(45, "GetItemName", (Func<CityItem, string>)GetExperienceName);
                        lists.CloseComponent();
                        lists.AddMarkupContent(46, "\n\n                                    ");

                        lists.OpenComponent<ListCard<CityItem>>(47);
                        lists.AddAttribute(48, "Header", GeneralLocalization.Sounds);
                        lists.AddAttribute(49, "Items", City.Sounds);
                        lists.AddAttribute(50, "ShowFavorites", true);
                        lists.AddAttribute(51, "GetIsFavorited", (Func<CityItem, bool>)GetIsFavorited);
                        lists.AddAttribute(52, "GetItemName", (Func<CityItem, string>)GetSoundName);
                        lists.CloseComponent();
                        lists.AddMarkupContent(53, "\n\n                                    ");

                        lists.OpenComponent<ListCard<CityItem>>(54);
                        lists.AddAttribute(55, "Header", GeneralLocalization.Outings);
                        lists.AddAttribute(56, "Items", City.Outings);
                        lists.AddAttribute(57, "ShowFavorites", true);
                        lists.AddAttribute(58, "GetIsFavorited", (Func<CityItem, bool>)GetIsFavorited);
                        lists.AddAttribute(59, "GetItemName", (Func<CityItem, string>)GetOutingName);
                        lists.CloseComponent();
                        lists.AddMarkupContent(60, "\n\n                                    ");

                        // Passing GetIsFavorited, which takes a CityItem, as a Func over
                        // ActivityItem compiles only because ActivityItem converts to CityItem.
                        lists.OpenComponent<ListCard<ActivityItem>>(61);
                        lists.AddAttribute(62, "Header", GeneralLocalization.Activities);
                        lists.AddAttribute(63, "Items", City.Activities);
                        lists.AddAttribute(64, "ShowFavorites", true);
                        lists.AddAttribute(65, "GetIsFavorited", (Func<ActivityItem, bool>)GetIsFavorited);
                        lists.AddAttribute(66, "GetItemName", (Func<ActivityItem, string>)GetActivityName);
                        lists.CloseComponent();

                        lists.CloseElement();
                        lists.CloseElement();
                    }));
                    content.CloseComponent();

                    content.CloseElement();
                    content.CloseElement();
                    // The early return stops the city layout from falling through into the loader.
                    return;
                }

                content.OpenComponent<Loader>(67);
                content.CloseComponent();
            }));
            builder.AddAttribute(68, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => denied => {
                denied.OpenComponent<NotAuthorizedView>(69);
                denied.CloseComponent();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(70, "\n\n\n");

            // The panel is placed outside the authorization view, so a not-found error can show
            // even while the loader is still displayed.
            builder.OpenComponent<HttpError>(71);
            builder.AddAttribute(72, "ErrorHidden", HttpErrorHidden);
            builder.AddAttribute(73, "HttpResponseMessage", HttpErrorResult);
            // This callback only hides the panel; it does not run the action stored in
            // OnCloseHttp.
            builder.AddAttribute(74, "CloseCallback", EventCallback.Factory.Create<MouseEventArgs>(this, () => { HttpErrorHidden = true; }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Initialization runs in a fixed order: check authentication, load data, resolve the city,
        /// then copy the admin lookup lists.
        /// </summary>
        protected override async Task OnInitializedAsync() {

            // An unauthenticated user skips all loading, so City stays null.
            if (!await DataHandler.IsUserAuthenticated())
                return;

            // The handler loads these entity collections before the city lookup and the All* lists
            // below read from it.
            await DataHandler.Load(CosmosEntityType.City, CosmosEntityType.Outing, CosmosEntityType.AdditionalContent, CosmosEntityType.Sound, CosmosEntityType.Experience);

            if (!string.IsNullOrEmpty(CityId)) {
                City city = await DataHandler.GetCityById(CityId);
                if (city != null) {
                    City = city;
                }
                else {
                    // An id with no matching city raises a NotFound error, and City is left null.
                    HttpErrorOccurred(new SharedConstants.SyncRequestResponse(false, System.Net.HttpStatusCode.NotFound, GeneralLocalization.IdNotFoundError));
                }
            }

            // Non-admins keep the empty lists, so every list item shows its raw Id as its label.
            if(DataHandler.IsAdmin) {
                Experiences = DataHandler.AllExperiences;
                Sounds = DataHandler.AllSounds;
                Outings = DataHandler.AllOutings;    
            }
        }

        /// <summary>
        /// The relative path is resolved against the application's base URI.
        /// </summary>
        private void Back() {
            Navigation.NavigateTo("cities");
        }

        /// <summary>
        /// The item's Id is matched against the loaded experiences, and the name for the current
        /// Language is returned. If no experience has that Id, the ?. yields null and the ??
        /// returns the Id; for example, an item "e7" with no match is shown as "e7".
        /// </summary>
        private string GetExperienceName(CityItem cityItem) {

            return Experiences.FirstOrDefault(e => e.Id == cityItem.Id)?.NameLoc[Language] ?? cityItem.Id;
        }

        private string GetSoundName(CityItem cityItem) {

            return Sounds.FirstOrDefault(e => e.Id == cityItem.Id)?.NameLoc[Language] ?? cityItem.Id;
        }

        private string GetOutingName(CityItem cityItem) {

            return Outings.FirstOrDefault(e => e.Id == cityItem.Id)?.NameLoc[Language] ?? cityItem.Id;
        }

        /// <summary>
        /// Activity items carry their own name, so no lookup list is searched.
        /// </summary>
        private string GetActivityName(ActivityItem activityItem) {
            return activityItem.Name;
        }

        /// <summary>
        /// The favorite star reflects the item's IsFeatured flag and is not a per-user setting.
        /// </summary>
        private bool GetIsFavorited(CityItem cityItem) {
            return cityItem.IsFeatured;
        }

        /// <summary>
        /// An optional action to run when the error is dismissed through OnCloseHttpError; it holds
        /// at most one action at a time.
        /// </summary>
        private Action OnCloseHttp { get; set; }

        /// <summary>
        /// Each call replaces any earlier response and action, so only the latest error is shown.
        /// </summary>
        private void HttpErrorOccurred(SharedConstants.SyncRequestResponse httpResponse, Action onClose = null) {

            OnCloseHttp = onClose;
            HttpErrorResult = httpResponse;
            HttpErrorHidden = false;
            // The render is requested here because this can be called mid-initialization, before
            // the framework re-renders on its own.
            StateHasChanged();
        }

        private void OnCloseHttpError() {
            // The action runs first and is then cleared, so it fires at most once for each error.
            OnCloseHttp?.Invoke();
            OnCloseHttp = null;
            HttpErrorHidden = true;
        }

    }

}
