/*
 * Shows the experience listing page to signed-in users. OnInitializedAsync reads the user's
 * preferred language, loads experience data through DataHandler and sorts it. BuildRenderTree
 * shows a loader until the experience cache is flagged as loaded. Once loaded, it renders either a
 * searchable card list or, when no experiences exist at all, a service description with a booking
 * button. Search changes re-sort and filter DataHandler's shared lists and then force a re-render;
 * the page only renders DataHandler's SelectedExperiences after those calls.
 */
using Culture_Models.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using SolbeVan.Client.Handlers;
using SolbeVan.Client.Localization;
using SolbeVan.Client.Shared;
using static SolbeVan.Client.Handlers.SharedConstants;
using SolbeVan.Client.Pages.Forms;
using SolbeVan.Client.Models;

namespace SolbeVan.Client.Pages;

[Route("/experiences")]
[Authorize]
public class ExperiencePage : ComponentBase
{
    /// <summary>
    /// One fixed size is given to the add card in both the Admin and non-Admin branches, so either
    /// variant lines up with the list.
    /// </summary>
    private const string CardStyle = "height: 308px; width: 173px";

    /// <summary>
    /// Raw markup used as the service section's child content when there are no experiences: two
    /// absolutely positioned images inside a box with a fixed aspect ratio.
    /// </summary>
    private const string ServiceImages =
        "<div style=\"aspect-ratio: 1032/768; width: 100%; position: relative;\"><div style=\"position: absolute; bottom: 15%; left: 0; width: 50%; aspect-ratio: 1689/1280\" class=\"image-container orange\"><div class=\"image-border\" style=\"background: url('/images/homepage/ar-1.webp') center; background-size: cover; width: 100%; height: 100%\"></div></div>\n                    <div style=\"position: absolute; right: 0; height: 100%; aspect-ratio: 884/1280\" class=\"image-container purple\"><div class=\"image-border\" style=\"background: url('/images/homepage/ar-2.webp') center; background-size: cover; width: 100%; height: 100%\"></div></div></div>";

    [Inject]
    private NavigationManager? Navigation { get; set; }

    [Inject]
    private DataBaseHandler? DataHandler { get; set; }

    /// <summary>
    /// Starts as Recent and is replaced by whatever mode the search area reports.
    /// </summary>
    private SortMode SortBy { get; set; } = SortMode.Recent;

    private string SearchTerm { get; set; } = "";
    /// <summary>
    /// Keeps its default until OnInitializedAsync sets it; it is passed to every experience card.
    /// </summary>
    private Language Language { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, GeneralLocalization.Experiences)));
        builder.CloseComponent();

        // Returning here renders only the title and the loader until the cache flag turns true.
        // Blazor re-renders once the async initialisation completes.
        if (!CacheStatus.Get<Experience>())
        {
            builder.OpenComponent<Loader>(42);
            builder.CloseComponent();
            return;
        }

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "list-spacer viewPage");

        // Branches on the full list rather than the filtered one, so a search with no hits still
        // shows the header, search area and add card, just with no experience cards.
        if (DataHandler.AllExperiences.Count > 0)
        {
            builder.OpenComponent<PageHeader>(5);
            builder.AddAttribute(6, "Header", GeneralLocalization.Experiences);
            builder.AddAttribute(7, "ShowButton", false);
            builder.CloseComponent();
            builder.AddMarkupContent(8, "\n            ");

            builder.OpenComponent<SearchArea>(9);
            builder.AddAttribute(10, "OnSearchUpdated", new Action<string, SortMode>(OnSearchUpdated));
            builder.AddAttribute(11, "DisplayMode", DisplayType.DropdownDesktopTabsMobile);
            builder.AddAttribute(12, "ValidSortModes", new[] { SortMode.Recent, SortMode.Alphabetical, SortMode.Garbage });
            builder.CloseComponent();
            builder.AddMarkupContent(13, "\n            <div class=\"divider\"></div>\n            ");

            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "portraitCardListView");

            // The Admin policy decides what the add card does: admins open the add form, everyone
            // else gets the booking link.
            builder.OpenComponent<AuthorizeView>(16);
            builder.AddAttribute(17, "Policy", "Admin");
            builder.AddAttribute(18, "Authorized", (RenderFragment<AuthenticationState>)(context => card =>
            {
                card.OpenComponent<AddCard>(19);
                card.AddAttribute(20, "Text", GeneralLocalization.NewExperience);
                card.AddAttribute(21, "style", CardStyle);
                card.AddAttribute(22, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this, NewExperience));
                card.CloseComponent();
            }));
            builder.AddAttribute(23, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => card =>
            {
                card.OpenComponent<AddCard>(24);
                card.AddAttribute(25, "Text", "Book a meeting to create an Experience");
                card.AddAttribute(26, "style", CardStyle);
                card.AddAttribute(27, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this, BookingLink));
                card.CloseComponent();
            }));
            builder.CloseComponent();

            // A null or empty selection leaves only the add card in the list. Sequence numbers 28
            // to 33 repeat on every loop pass, which is how Blazor expects loop content to be
            // numbered.
            var selected = DataHandler.SelectedExperiences;
            if (selected != null && selected.Count > 0)
            {
                foreach (var experience in DataHandler.SelectedExperiences)
                {
                    builder.OpenElement(28, "a");
                    builder.AddAttribute(29, "class", "addCard");
                    // Each card links to its view page by Id, e.g. Id 7 gives "/experienceview/7".
                    builder.AddAttribute(30, "href", "/experienceview/" + experience.Id);
                    builder.OpenComponent<ExperienceCard>(31);
                    builder.AddAttribute(32, "Experience", experience);
                    builder.AddAttribute(33, "Language", Language);
                    builder.CloseComponent();
                    builder.CloseElement();
                }
            }

            builder.CloseElement();
        }
        else
        {
            builder.OpenComponent<ServiceDescriptionSection>(34);
            builder.AddAttribute(35, "Header", ServiceDescriptionResource.ExperienceSubheading);
            builder.AddAttribute(36, "SubHeader", ServiceDescriptionResource.ExperienceHeading);
            builder.AddAttribute(37, "Description", ServiceDescriptionResource.ExperienceDescription);
            builder.AddAttribute(38, "Button", ServiceDescriptionResource.ExperienceButton);
            builder.AddAttribute(39, "ButtonClicked", EventCallback.Factory.Create<MouseEventArgs>(this, BookingLink));
            builder.AddAttribute(40, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(41, ServiceImages)));
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // An unauthenticated user gets no data load here, so nothing sets the cache flag on this
        // path.
        if (await DataHandler.IsUserAuthenticated() == false)
        {
            return;
        }

        Language = await DataHandler.GetPrefferedLanguage();
        await DataHandler.Load(CosmosEntityType.Experience);
        // Sorting always uses English, whatever the preferred language is.
        DataHandler.SortExperiences(SortBy, Language.English);
    }

    private void NewExperience(MouseEventArgs e)
    {
        Navigation.NavigateTo("experienceadd", false);
    }

    /// <summary>
    /// SearchArea calls this on each change. Sorting runs first, and searching then narrows the
    /// result; an empty term leaves the full sorted list.
    /// </summary>
    private void OnSearchUpdated(string text, SortMode mode)
    {
        SortBy = mode;
        SearchTerm = text;

        DataHandler.SortExperiences(SortBy, Language.English);

        if (!string.IsNullOrEmpty(SearchTerm))
            DataHandler.SearchExperiences(SearchTerm);

        // The callback is a plain Action rather than an EventCallback, so Blazor does not
        // re-render on its own; without this call, the new order would not show.
        StateHasChanged();
    }

    private void BookingLink(MouseEventArgs e)
    {
        // An absolute external URL is outside the app's base URI, so NavigationManager does a full
        // page load and leaves the app.
        Navigation.NavigateTo("https://app.apollo.io/#/meet/sample_user/30-min", false);
    }
}
