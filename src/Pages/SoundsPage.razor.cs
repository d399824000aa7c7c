/*
 * Lists all sounds to signed-in users as a searchable grid of cards linking to each sound's detail
 * page. OnInitializedAsync loads the sound store and sorts it once by SortBy; after that, the
 * SearchArea drives OnSearchUpdated, which sorts again and optionally searches through DataHandler
 * before re-rendering. BuildRenderTree shows a Loader until CacheStatus reports sounds as
 * available, then either the header, search and grid, or an introduction section when no sounds
 * exist. Every new-sound control leads to NewSound, which opens the sound creation page.
 */
using SolbeVan.Client.Handlers;
using SolbeVan.Client.Localization;
using SolbeVan.Client.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using System.Linq.Expressions;
using System.Reflection.Metadata;
using SolbeVan.Client.Shared;
using Culture_Models.Models;

namespace SolbeVan.Client.Pages;

[Authorize]
[Route("/sounds")]
public class SoundsPage : ComponentBase
{
    [Inject]
    private NavigationManager Navigation { get; set; } = default!;

    [Inject]
    private DataBaseHandler DataHandler { get; set; } = default!;

    /// <summary>
    /// Starts as Recent for the first sort and is replaced by each mode the SearchArea reports.
    /// </summary>
    private SharedConstants.SortMode SortBy { get; set; } = SharedConstants.SortMode.Recent;

    /// <summary>
    /// Holds the last text from the SearchArea; an empty value means no search is applied.
    /// </summary>
    private string SearchTerm { get; set; } = "";

    private Language Language { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(2, GeneralLocalization.Sounds);
        }));
        builder.CloseComponent();

        // Rendering waits on the cache flag for Sound rather than on the load task in
        // OnInitializedAsync.
        if (CacheStatus.Get<Sound>())
        {
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "list-spacer viewPage");

            // With no sounds at all, an introduction section with its own new-sound button
            // replaces the header, search bar and grid.
            if (DataHandler.AllSounds.Count > 0)
            {
                builder.OpenComponent<PageHeader>(5);
                builder.AddAttribute(6, "Header", GeneralLocalization.Sounds);
                builder.AddAttribute(7, "ButtonText", GeneralLocalization.NewSound);
                builder.AddAttribute(8, "OnButtonClicked", EventCallback.Factory.Create<MouseEventArgs>(this, NewSound));
                // With the header button turned off, the AddCard at the head of the grid is this
                // branch's new-sound control.
                builder.AddAttribute(9, "ShowButton", false);
                builder.CloseComponent();
                builder.AddMarkupContent(10, "\n            ");

                builder.OpenComponent<SearchArea>(11);
                // A plain Action rather than an EventCallback, so OnSearchUpdated calls
                // StateHasChanged itself to redraw the grid.
                builder.AddAttribute(12, "OnSearchUpdated", new Action<string, SharedConstants.SortMode>(OnSearchUpdated));
                // Only these three modes are offered, so OnSearchUpdated receives only one of them
                // from this SearchArea.
                builder.AddAttribute(13, "ValidSortModes", new[]
                {
                    SharedConstants.SortMode.Recent,
                    SharedConstants.SortMode.Alphabetical,
                    SharedConstants.SortMode.Garbage
                });
                builder.CloseComponent();
                builder.AddMarkupContent(14, "\n            <div class=\"divider\"></div>\n            ");

                builder.OpenElement(15, "div");
                builder.AddAttribute(16, "class", "d-flex justify-content-center");
                builder.OpenElement(17, "div");
                builder.AddAttribute(18, "class", "portraitCardListView");

                builder.OpenComponent<AddCard>(19);
                builder.AddAttribute(20, "Text", GeneralLocalization.NewSound);
                builder.AddAttribute(21, "style", "height: 308px; width: 173px");
                builder.AddAttribute(22, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this, NewSound));
                builder.CloseComponent();

                // The grid lists DataHandler.SelectedSounds, which this page changes only by
                // calling SortSounds and SearchSounds.
                foreach (Sound sound in DataHandler.SelectedSounds)
                {
                    builder.OpenElement(23, "a");
                    builder.AddAttribute(24, "class", "addCard");
                    // The link follows SoundView's /soundview/{SoundId} route, so that page looks
                    // the sound up by Id instead of receiving the object.
                    builder.AddAttribute(25, "href", "/soundview/" + sound.Id);
                    builder.OpenComponent<SoundCard>(26);
                    builder.AddAttribute(27, "Sound", sound);
                    builder.CloseComponent();
                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenComponent<ServiceDescriptionSection>(28);
                builder.AddAttribute(29, "Header", ServiceDescriptionResource.SoundsHeading);
                builder.AddAttribute(30, "SubHeader", ServiceDescriptionResource.SoundsSubheading);
                builder.AddAttribute(31, "Description", ServiceDescriptionResource.SoundsDescription);
                builder.AddAttribute(32, "Button", ServiceDescriptionResource.SoundsButton);
                builder.AddAttribute(33, "ButtonClicked", EventCallback.Factory.Create<MouseEventArgs>(this, NewSound));
                // Decorative illustration: three phone frames and two speaker badges absolutely
                // positioned inside a square box, with positions given as percentages of that box.
                builder.AddAttribute(34, "ChildContent", (RenderFragment)(illustration =>
                {
                    illustration.OpenElement(35, "div");
                    illustration.AddAttribute(36, "style", "aspect-ratio: 1032/1032; width: 100%; position: relative;");
                    illustration.AddMarkupContent(37, "<img src=\"images/homepage/bars.svg\" style=\"aspect-ratio: 1; width: 100%; position: absolute; left: 0; bottom: 0\">\n                    ");

                    illustration.OpenElement(38, "div");
                    illustration.AddAttribute(39, "style", "position: absolute; left: 15%; bottom: 40%; width: 18%; aspect-ratio: 0.489563567362429;");
                    illustration.OpenComponent<IphoneFrame>(40);
                    illustration.AddAttribute(41, "ImageSource", "/images/homepage/augmented-reality-bank-street-engage-art 1.webp");
                    illustration.AddAttribute(42, "Width", "100%");
                    illustration.CloseComponent();
                    illustration.CloseElement();
                    illustration.AddMarkupContent(43, "\n                    ");

                    illustration.OpenElement(44, "div");
                    illustration.AddAttribute(45, "style", "position: absolute; left: 30%; bottom: 5%; width: 24%; aspect-ratio: 0.489563567362429;");
                    illustration.OpenComponent<IphoneFrame>(46);
                    illustration.AddAttribute(47, "ImageSource", "/images/homepage/augmented-reality-bank-street-engage-art 1-1.webp");
                    illustration.AddAttribute(48, "Width", "100%");
                    illustration.CloseComponent();
                    illustration.AddMarkupContent(49, "\n                        ");
                    illustration.AddMarkupContent(50, "<div style=\"position: absolute; right: -10%; bottom: -5%; width: 30%; box-shadow: 13px 13px 25px var(--box-shadow); border-radius: 50%; background: var(--primary-2); padding: 7%\"><img src=\"/images/homepage/volume.svg\" style=\"width: 100%; height: 100%\"></div>");
                    illustration.CloseElement();
                    illustration.AddMarkupContent(51, "\n                    ");

                    illustration.OpenElement(52, "div");
                    illustration.AddAttribute(53, "style", "position: absolute; left: 50%;  top: 0; width: 32%; aspect-ratio: 0.489563567362429;");
                    illustration.OpenComponent<IphoneFrame>(54);
                    illustration.AddAttribute(55, "ImageSource", "/images/homepage/augmented-reality-bank-street-engage-art 1-2.webp");
                    illustration.AddAttribute(56, "Width", "100%");
                    illustration.CloseComponent();
                    illustration.AddMarkupContent(57, "\n                        ");
                    illustration.AddMarkupContent(58, "<div style=\"position: absolute; right: -10%; bottom: -5%; width: 30%; box-shadow: 13px 13px 25px var(--box-shadow); border-radius: 50%; background: var(--primary-2); padding: 7%\"><img src=\"/images/homepage/volume.svg\" style=\"width: 100%; height: 100%\"></div>");
                    illustration.CloseElement();

                    illustration.CloseElement();
                }));
                builder.CloseComponent();
            }

            builder.CloseElement();
            // Returning here skips the Loader that follows, which is reached only while the cache
            // flag is false.
            return;
        }

        builder.OpenComponent<Loader>(59);
        builder.CloseComponent();
    }

    /// <summary>
    /// Runs once per page instance, so the initial sort happens only on first load; later ordering
    /// comes from OnSearchUpdated.
    /// </summary>
    protected override async  Task OnInitializedAsync()
    {
        if (!await DataHandler.IsUserAuthenticated())
        {
            return;
        }

        Language = await DataHandler.GetPrefferedLanguage();

        // Only the Sound store is loaded, since this page reads nothing else from DataHandler.
        await DataHandler.Load(CosmosEntityType.Sound);

        DataHandler.SortSounds(SortBy, Language.None);
    }

    /// <summary>
    /// Navigation with default options, so it stays client-side to the sound creation route.
    /// </summary>
    private void NewSound(MouseEventArgs e)
    {
        Navigation.NavigateTo("soundadd");
    }

    /// <summary>
    /// Sorting runs before searching, and a null or empty term skips SearchSounds entirely. For
    /// example, mode Alphabetical with text "" results in only the SortSounds call; with text
    /// "bell", SearchSounds("bell") follows the sort.
    /// </summary>
    private void OnSearchUpdated(string text, SharedConstants.SortMode mode)
    {
        SortBy = mode;
        SearchTerm = text;

        DataHandler.SortSounds(SortBy, Language.None);

        if (!string.IsNullOrEmpty(SearchTerm))
        {
            DataHandler.SearchSounds(SearchTerm);
        }

        StateHasChanged();
    }
}
