/*
 * Lists anchors for admins one page at a time, with search, sort and type filter controls.
 * Rendering waits until CacheStatus reports anchors as cached, then shows a page of
 * DataHandler.SelectedAnchors, with each card linking to its detail view. OnInitializedAsync loads
 * the anchors and sorts them once. Search, sort and filter changes all go through OnSearchUpdated,
 * which re-sorts, optionally searches, applies the type filter to the handler's selection and
 * resets to the first page. PageNumber is zero-based inside the page, while PageSelection sees
 * one-based numbers.
 */
using Culture_Models.Models;
using SolbeVan.Client.Handlers;
using static SolbeVan.Client.Handlers.SharedConstants;
using SolbeVan.Client.Localization;
using SolbeVan.Client.Models;
using SolbeVan.Client.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace SolbeVan.Client.Pages;

[Route("/anchors")]
public class AnchorsPage : ComponentBase
{
    /// <summary>
    /// Zero-based page index.
    /// </summary>
    private int PageNumber { get; set; }=0;
    /// <summary>
    /// Static, so every instance of the page shares one value.
    /// </summary>
    private static int ItemsPerPage { get; set; } = 24;
    private Language Language { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, GeneralLocalization.Anchors)));
        builder.CloseComponent();

        // Shows only the loader until anchors are reported as cached.
        if (!CacheStatus.Get<Anchor>())
        {
            builder.OpenComponent<Loader>(31);
            builder.CloseComponent();
            return;
        }

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "list-spacer viewPage");

        builder.OpenComponent<PageHeader>(5);
        builder.AddAttribute(6, "Header", GeneralLocalization.Anchors);
        builder.AddAttribute(7, "ButtonText", GeneralLocalization.AnchorAdd);
        builder.AddAttribute(8, "OnButtonClicked", EventCallback.Factory.Create<MouseEventArgs>(this, NewAnchors));
        builder.CloseComponent();

        builder.OpenComponent<SearchArea>(10);
        builder.AddAttribute(11, "OnSearchUpdated", (Action<string, SortMode>)OnSearchUpdated);
        builder.AddAttribute(12, "ValidSortModes", new[] { SortMode.Recent, SortMode.Alphabetical });
        builder.CloseComponent();

        builder.OpenComponent<EnumSelection<Handlers.SharedConstants.AnchorType>>(14);
        builder.AddAttribute(15, "SelectionChanged", (Action<Handlers.SharedConstants.AnchorType>)SelectionChanged);
        builder.CloseComponent();

        builder.AddMarkupContent(16, "<div class=\"divider\"></div>");

        builder.OpenComponent<PageSelection>(17);
        // Shown one-based: PageNumber 0 displays as page 1.
        builder.AddAttribute(18, "CurrentPage", PageNumber + 1);
        builder.AddAttribute(19, "ItemsPerPage", ItemsPerPage);
        builder.AddAttribute(20, "PageNumberChanged", (Action<int>)PageNumberChanged);
        // Counts the whole filtered selection, not only the current page.
        builder.AddAttribute(21, "TotalElements", DataHandler.SelectedAnchors.Count);
        builder.CloseComponent();

        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "landscapeCardListView");
        foreach (var anchor in Anchors)
        {
            builder.OpenElement(25, "a");
            builder.AddAttribute(26, "class", "addCard");
            // Each card links to the detail route with the anchor id as its parameter.
            builder.AddAttribute(27, "href", "/anchorview/" + anchor.Id);
            builder.OpenComponent<AnchorCard>(28);
            builder.AddAttribute(29, "Anchor", anchor);
            builder.AddAttribute(30, "Language", Language);
            builder.CloseComponent();
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
    }
    
    protected override async Task OnInitializedAsync()
    {
        // Users who are unauthenticated or not admins skip the load and the sort.
        if (!await DataHandler.IsUserAuthenticated() || !DataHandler.IsAdmin)
        {
            return;
        }
        
        Language = await DataHandler.GetPrefferedLanguage();
        await DataHandler.Load(CosmosEntityType.Anchor);
        // The first sort uses the default SortMode.Recent.
        DataHandler.SortAnchors(SortBy);
    }

    /// <summary>
    /// Recomputed on every access from the current selection, page size and page index.
    /// </summary>
    private List<Anchor> Anchors =>
            Endpoints.GetPage(DataHandler.SelectedAnchors, ItemsPerPage, PageNumber);

    private void NewAnchors(MouseEventArgs e)
    {
        Navigation.NavigateTo("anchoradd");
    }

    [Inject]
    private NavigationManager Navigation { get; set; } = default!;
    [Inject]
    private DataBaseHandler DataHandler { get; set; } = default!;


    private SortMode SortBy { get; set; } = SortMode.Recent;
    private string SearchTerm { get; set; } = "";
    

    /// <summary>
    /// The steps run in this order on every change: sort, search only when the term is non-empty,
    /// then the type filter.
    /// </summary>
    private void OnSearchUpdated(string text, SortMode mode)
    {
        SortBy = mode;
        SearchTerm = text;
        DataHandler.SortAnchors(SortBy);
        if (!string.IsNullOrEmpty(SearchTerm))
        {
            DataHandler.SearchAnchors(SearchTerm);
        }
        DataHandler.FilterAnchorsBy(FilterBy);
        // The new selection may be shorter, so a kept page could lie past its end.
        PageNumber = 0;
        StateHasChanged();
    }

    private void PageNumberChanged(int page)
    {
        // Turns the one-based page back to zero-based and clamps it at zero: page 3 becomes 2,
        // page 0 stays 0.
        PageNumber = int.Max(page-1, 0);
        StateHasChanged();
    }
    
    private void SelectionChanged(Handlers.SharedConstants.AnchorType type)
    {
        // All maps to null, meaning no type filter; any other unmapped value throws.
        FilterBy = type switch
        {
            Handlers.SharedConstants.AnchorType.All => null,
            Handlers.SharedConstants.AnchorType.AzureSpatialAnchor => Culture_Models.Models.AnchorType.AzureSpatial,
            Handlers.SharedConstants.AnchorType.GPSOnly => Culture_Models.Models.AnchorType.GPSOnly,
            Handlers.SharedConstants.AnchorType.EasyAR => Culture_Models.Models.AnchorType.EasyAR,
            _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
        };
        // Reruns the whole pipeline with the kept term and sort so that the new filter replaces
        // the old one.
        OnSearchUpdated(SearchTerm, SortBy);
    }

    /// <summary>
    /// Null means anchors of every type are kept.
    /// </summary>
    public Culture_Models.Models.AnchorType? FilterBy { get; set; }
}
