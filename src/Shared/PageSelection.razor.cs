/*
 * Renders a pager made of previous and next arrows, the first two pages, a window of up to three
 * pages near the current one, and the last two pages, with an ellipsis wherever the shown numbers
 * skip some. The page count comes from TotalElements and ItemsPerPage. Every page change goes
 * through SetNumber, which stores the page and reports it to PageNumberChanged.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace SolbeVan.Client.Shared
{
    public class PageSelection : ComponentBase
    {
        /// <summary>
        /// The current selected page
        /// </summary>
        [Parameter]
        public int CurrentPage { get; set; }
        [Parameter]
        public int TotalElements { get; set; }
        [Parameter]
        public int ItemsPerPage { get; set; }
        [Parameter]
        public Action<int> PageNumberChanged { get; set; }
        private IEnumerable<int> StartPages { get { return new int[] { 1, 2 }; } }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // With one page or none, nothing is rendered at all.
            if (NumberOfPages <= 1)
            {
                return;
            }
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "pageNumbers");
            builder.OpenElement(2, "p");
            builder.AddAttribute(3, "class", "ti ti-chevron-left ti-button-small");
            builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DecreasePage));
            builder.CloseElement();
            builder.AddMarkupContent(5, "\n        ");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "horizontalGroupSpaceEvenly grow");
            foreach (var page in StartPages)
            {
                // Each link takes four sequence numbers, so start links use 8 to 11, window links
                // use 13 to 16 and end links use 18 to 21. This leaves 12, 17 and 22 for the
                // ellipses and the separator.
                BuildPageLink(builder, 8, page);
            }
            // An ellipsis shows only when a page lies between page 2 and the window. For 10 pages
            // at current page 1 the window is 3 to 5, so no ellipsis is drawn here.
            if (StartPages.Any() && CurrentPages.Any() && StartPages.Last() + 1 < CurrentPages.First())
            {
                builder.AddMarkupContent(12, "<p>...</p>");
            }
            foreach (var page in CurrentPages)
            {
                BuildPageLink(builder, 13, page);
            }
            // Same check at the end: with 10 pages and a window of 3 to 5, pages 6 to 8 are
            // hidden, so an ellipsis follows page 5.
            if (CurrentPages.Any() && EndPages.Any() && CurrentPages.Last() + 1 < EndPages.First())
            {
                builder.AddMarkupContent(17, "<p>...</p>");
            }
            foreach (var page in EndPages)
            {
                // Skips end pages that overlap the start pages. With 2 pages the end pages are 1
                // and 2, and both are already drawn.
                if (!StartPages.Contains(page))
                {
                    BuildPageLink(builder, 18, page);
                }
            }
            builder.CloseElement();
            builder.AddMarkupContent(22, "\n        ");
            builder.OpenElement(23, "p");
            builder.AddAttribute(24, "class", "ti ti-chevron-right ti-button-small");
            builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, IncreasePage));
            builder.CloseElement();
            builder.CloseElement();
        }

        private void BuildPageLink(RenderTreeBuilder builder, int sequence, int page)
        {
            builder.OpenElement(sequence, "p");
            builder.AddAttribute(sequence + 1, "class", "pageLink " + Active(page));
            // The lambda captures each iteration's page, so every link sets its own number.
            builder.AddAttribute(sequence + 2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetNumber(page)));
            builder.AddContent(sequence + 3, page);
            builder.CloseElement();
        }

        /// <summary>
        /// PageNumberChanged is invoked here too, so the parent receives the clamped page on
        /// initialization.
        /// </summary>
        protected override void OnInitialized()
        {
            // Pages start at 1, as the links do, also while there are no pages yet.
            SetNumber(int.Max(int.Min(CurrentPage, NumberOfPages), 1));
        }
        private void IncreasePage()
        {
            // SetNumber runs even when the current page is already the last one, so the callback
            // fires with an unchanged number.
            SetNumber(int.Min(CurrentPage + 1, NumberOfPages));
        }
        private void DecreasePage()
        {
            SetNumber(int.Max(1, CurrentPage - 1));
        }
        private int NumberOfPages => (int)Math.Ceiling(TotalElements / (float)ItemsPerPage);
        private IEnumerable<int> CurrentPages
        {
            get
            {
                // The window starts one page before the current page. It is kept at 3 or later,
                // and for more than 5 pages it is kept at NumberOfPages - 3 or earlier; with 5
                // pages or fewer it is kept at 3, or at the page count when lower. For example, 10
                // pages with current page 5 gives start 4 and end 7, so pages 4, 5 and 6 are shown.
                var start = int.Clamp(CurrentPage - 1, int.Min(NumberOfPages, 3), NumberOfPages > 5 ?
                    int.Max(NumberOfPages - 3, 1) :
                    int.Min(NumberOfPages, 3));
                // Ending at NumberOfPages - 1 keeps the window clear of the last two pages, which
                // EndPages draws.
                var end = int.Min(start + 3, NumberOfPages - 1);
                // The count is floored at 0 because end can fall below start. With 3 pages, start
                // is 3 and end is 2, so the window is empty and pages 1 to 3 come from the start
                // and end pages.
                return Enumerable.Range(start, int.Max(end - start, 0));
            }
        }
        private IEnumerable<int> EndPages
        {
            get
            {
                return Enumerable.Range(NumberOfPages - 1, 2);
            }
        }
        private void SetNumber(int number)
        {
            CurrentPage = number;
            this.PageNumberChanged?.Invoke(number);
        }
        private string Active(int page)
        {
            // Marks the current page's link with the active class.
            return page == CurrentPage ? "active" : "";
        }
    }
}
