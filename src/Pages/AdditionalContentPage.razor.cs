/*
 * Lists additional content for admins and lets them search, sort, filter and start creating new
 * content. OnInitializedAsync loads the content set and sorts it once. While CacheStatus reports
 * the AdditionalContent cache as not ready, the authorized branch renders only a Loader.
 * SearchArea and the filter selector both lead into OnSearchUpdated, which reapplies sort, search
 * and filter on DataHandler from the stored SortBy, SearchTerm and _activeFilter. The list is then
 * rendered from DataHandler.SelectedAdditionalContent. A separate selector in the header only
 * chooses which add page NewContent opens.
 */
using Culture_Models.Models;
using SolbeVan.Client.Handlers;
using SolbeVan.Client.Localization;
using SolbeVan.Client.Models;
using SolbeVan.Client.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace SolbeVan.Client.Pages
{
    [Authorize]
    [Route("/content")]
    public class AdditionalContentPage : ComponentBase
    {
        [Inject]
        private NavigationManager Navigation { get; set; } = null;

        [Inject]
        private DataBaseHandler DataHandler { get; set; } = null;
        /// <summary>
        /// The last sort mode chosen, kept so a filter change can reapply it; it starts at Recent.
        /// </summary>
        private SharedConstants.SortMode SortBy { get; set; } = SharedConstants.SortMode.Recent;
        /// <summary>
        /// Empty means OnSearchUpdated skips the search step.
        /// </summary>
        private string SearchTerm { get; set; } = "";
        /// <summary>
        /// Starts at Header so the new-content button works before the user picks a type; All is
        /// not offered in that selector, so NewContent does not reach its throwing branch through
        /// it.
        /// </summary>
        private ContentType SelectedContentType { get; set; } = ContentType.Header;
        private Language Language { get; set; }

        /// <summary>
        /// The AuthorizeView requires the Admin policy, and NotAuthorized renders
        /// NotAuthorizedView. Sequence numbers 52 to 54 sit out of source order because they belong
        /// to the loader and NotAuthorized branches, so new calls need numbers not used anywhere in
        /// this component.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, GeneralLocalization.AdditionalContent)));
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\n\n");
            builder.OpenComponent<AuthorizeView>(4);
            builder.AddAttribute(5, "Policy", "Admin");
            builder.AddAttribute(6, "Authorized", (RenderFragment<AuthenticationState>)(context => BuildAuthorizedContent));
            builder.AddAttribute(53, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => BuildNotAuthorizedContent));
            builder.CloseComponent();
        }

        private void BuildAuthorizedContent(RenderTreeBuilder builder)
        {
            // Until this check passes, neither the list, the search area nor the selectors are
            // rendered.
            if (CacheStatus.Get<AdditionalContent>() == false)
            {
                builder.OpenComponent<Loader>(52);
                builder.CloseComponent();
                return;
            }
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "list-spacer viewPage");
            builder.OpenComponent<PageHeader>(9);
            builder.AddAttribute(10, "Header", GeneralLocalization.AdditionalContent);
            builder.AddAttribute(11, "ButtonText", GeneralLocalization.NewContent);
            builder.AddAttribute(12, "OnButtonClicked", EventCallback.Factory.Create<MouseEventArgs>(this, NewContent));
            builder.AddAttribute(13, "ChildContent", (RenderFragment)(header =>
            {
                header.OpenComponent<EnumSelection<ContentType>>(14);
                // Chooses the kind of content to create; it feeds UpdateSelection, not the list
                // filter.
                header.AddAttribute(15, "ValidModes", new ContentType[] { ContentType.Header, ContentType.Activity, ContentType.Route, ContentType.SilentDisco });
                header.AddAttribute(16, "SelectionChanged", new Action<ContentType>(UpdateSelection));
                header.CloseComponent();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(17, "\n                ");
            builder.OpenComponent<SearchArea>(18);
            builder.AddAttribute(19, "OnSearchUpdated", new Action<string, SharedConstants.SortMode>(OnSearchUpdated));
            builder.AddAttribute(20, "ValidSortModes", new SharedConstants.SortMode[] { SharedConstants.SortMode.Recent, SharedConstants.SortMode.Alphabetical });
            builder.CloseComponent();
            builder.AddMarkupContent(21, "\n                ");
            builder.OpenComponent<EnumSelection<ContentType>>(22);
            // Filter choices; Route is not offered here, although SelectionChanged maps it the
            // same way as Activity.
            builder.AddAttribute(23, "ValidModes", new ContentType[] { ContentType.All, ContentType.Header, ContentType.Activity, ContentType.SilentDisco });
            builder.AddAttribute(24, "SelectionChanged", new Action<ContentType>(SelectionChanged));
            builder.CloseComponent();
            builder.AddMarkupContent(25, "\n                <div class=\"divider\"></div>\n                ");
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "landscapeCardListView");
            // Cases are tried from top to bottom and the first matching type wins; each picks the
            // view route for its type, and anything that matches none of the three types gets a
            // ContentCard linking to headerview.
            foreach (AdditionalContent content in DataHandler.SelectedAdditionalContent)
            {
                switch (content)
                {
                    case RouteActivityContent route:
                        builder.OpenElement(28, "a");
                        builder.AddAttribute(29, "class", "addCard");
                        builder.AddAttribute(30, "href", "/content/routeactivityview/" + content.Id);
                        // Cards in this list receive only Content and Language; no error or
                        // language callbacks are wired here.
                        builder.OpenComponent<ActivityContentCard>(31);
                        builder.AddAttribute(32, "Content", route);
                        builder.AddAttribute(33, "Language", Language);
                        builder.CloseComponent();
                        builder.CloseElement();
                        break;
                    // The silentdiscoview route is served by ActivityContentView, which loads the
                    // item by id as an ActivityTypeContent.
                    case SilentDiscoActivity silentDisco:
                        builder.OpenElement(34, "a");
                        builder.AddAttribute(35, "class", "addCard");
                        builder.AddAttribute(36, "href", "/content/silentdiscoview/" + content.Id);
                        builder.OpenComponent<ActivityContentCard>(37);
                        builder.AddAttribute(38, "Content", silentDisco);
                        builder.AddAttribute(39, "Language", Language);
                        builder.CloseComponent();
                        builder.CloseElement();
                        break;
                    case ActivityTypeContent activity:
                        builder.OpenElement(40, "a");
                        builder.AddAttribute(41, "class", "addCard");
                        builder.AddAttribute(42, "href", "/content/activityview/" + content.Id);
                        builder.OpenComponent<ActivityContentCard>(43);
                        builder.AddAttribute(44, "Content", activity);
                        builder.AddAttribute(45, "Language", Language);
                        builder.CloseComponent();
                        builder.CloseElement();
                        break;
                    default:
                        builder.OpenElement(46, "a");
                        builder.AddAttribute(47, "class", "addCard");
                        builder.AddAttribute(48, "href", "/content/headerview/" + content.Id);
                        builder.OpenComponent<ContentCard>(49);
                        builder.AddAttribute(50, "Content", content);
                        builder.AddAttribute(51, "Language", Language);
                        builder.CloseComponent();
                        builder.CloseElement();
                        break;
                }
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        private void BuildNotAuthorizedContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<NotAuthorizedView>(54);
            builder.CloseComponent();
        }

        /// <summary>
        /// An unauthenticated user returns here before Language is set or anything is loaded.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            if (!await DataHandler.IsUserAuthenticated())
            {
                return;
            }
            Language = await DataHandler.GetPrefferedLanguage();
            await DataHandler.Load(CosmosEntityType.Content);
            // This first sort passes Language.Default, while later sorts in OnSearchUpdated pass
            // the stored Language.
            DataHandler.SortAdditionalContent(SortBy, Language.Default);
        }
        /// <summary>
        /// Activity and SilentDisco both open the activityadd page; All, or any value outside the
        /// enum's named members, throws ArgumentOutOfRangeException.
        /// </summary>
        private void NewContent(Microsoft.AspNetCore.Components.Web.MouseEventArgs e)
        {
            switch (SelectedContentType)
            {
                case ContentType.Header:
                    Navigation.NavigateTo("content/headeradd");
                    break;
                case ContentType.Activity:
                    Navigation.NavigateTo("content/activityadd");
                    break;
                case ContentType.SilentDisco:
                    Navigation.NavigateTo("content/activityadd");
                    break;
                case ContentType.Route:
                    Navigation.NavigateTo("content/routeactivityadd");
                    break;
                case ContentType.All:
                default:
                    throw new ArgumentOutOfRangeException();
            }

        }

        /// <summary>
        /// Rebuilds the list from the stored state in a fixed order: sort, then search when the
        /// term is not empty, then the type filter. SearchArea calls it through a plain Action, so
        /// StateHasChanged is needed to redraw.
        /// </summary>
        private void OnSearchUpdated(string text, SharedConstants.SortMode mode)
        {
            SortBy = mode;
            SearchTerm = text;
            DataHandler.SortAdditionalContent(SortBy, Language);
            if (string.IsNullOrEmpty(SearchTerm) == false)
            {
                DataHandler.SearchAdditionalContent(SearchTerm);
            }
            DataHandler.FilterAdditionalContentBy(_activeFilter);
            StateHasChanged();
        }

        /// <summary>
        /// Only changes what NewContent opens; the list shown is unaffected.
        /// </summary>
        private void UpdateSelection(ContentType type)
        {
            SelectedContentType = type;
            StateHasChanged();
        }

        /// <summary>
        /// Null means no type filter, which is the All choice; it is set only by SelectionChanged
        /// and read by OnSearchUpdated.
        /// </summary>
        private AdditionalContentType? _activeFilter = null;

        /// <summary>
        /// Example: with SearchTerm park and SortBy Alphabetical, choosing SilentDisco sets the
        /// filter to SilentDisco and calls OnSearchUpdated(park, Alphabetical). That sorts
        /// alphabetically, searches for park and then filters, so the search and sort already in
        /// place are kept.
        /// </summary>
        private void SelectionChanged(ContentType type)
        {
            switch (type)
            {
                case ContentType.All:
                    _activeFilter = null;
                    break;
                case ContentType.Header:
                    _activeFilter = AdditionalContentType.Header;
                    break;
                case ContentType.Activity:
                    _activeFilter = AdditionalContentType.ActivityType;
                    break;
                case ContentType.SilentDisco:
                    _activeFilter = AdditionalContentType.SilentDisco;
                    break;
                case ContentType.Route:
                    // Route filters the same as Activity, since both map to
                    // AdditionalContentType.ActivityType.
                    _activeFilter = AdditionalContentType.ActivityType;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
            OnSearchUpdated(SearchTerm, SortBy);

        }

        /// <summary>
        /// Page-local choices for both selectors; SelectionChanged maps them to
        /// AdditionalContentType and NewContent maps them to add pages.
        /// </summary>
        private enum ContentType
        {
            All = 0,
            Header = 1,
            Activity = 2,
            SilentDisco = 3,
            Route = 4
        }
    }
}
