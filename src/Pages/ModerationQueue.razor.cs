/*
 * Shows the signed-in user's moderation queue as a list of link cards, one per moderated entity
 * that is not marked as garbage. On initialization the page checks authentication, asks
 * DataBaseHandler to load moderated data, and then copies the filtered list into
 * ModeratedEntities. Rendering is wrapped in an AuthorizeView, so the list markup is produced only
 * for authorized users. Each card picks its image and title by switching on the entity's runtime
 * type, and shows a status icon plus a localized status label.
 */
using Culture_Models.Models;
using SolbeVan.Client.Handlers;
using SolbeVan.Client.Localization;
using SolbeVan.Client.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;


namespace SolbeVan.Client.Pages
{
    [Route("/moderated")]
    public class ModerationQueue : ComponentBase
    {
        /// <summary>
        /// Stays null until OnInitializedAsync finishes loading, and stays null for good if the
        /// user is not authenticated; the renderer treats null and empty alike by rendering an
        /// empty card container.
        /// </summary>
        private List<ModeratedEntity> ModeratedEntities { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The context argument is ignored; the method group RenderAuthorized converts to a
            // RenderFragment, so AuthorizeView renders it only in its authorized state.
            RenderFragment<AuthenticationState> authorized = context => RenderAuthorized;
            builder.OpenComponent<AuthorizeView>(0);
            builder.AddAttribute(1, "Authorized", authorized);
            builder.CloseComponent();
        }

        private void RenderAuthorized(RenderTreeBuilder builder)
        {
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "list-spacer viewPage");
            builder.OpenComponent<PageHeader>(4);
            builder.AddAttribute(5, "Header", GeneralLocalization.ModerationQueue);
            builder.AddAttribute(6, "ShowButton", false);
            builder.CloseComponent();
            builder.AddMarkupContent(7, "\n            <div class=\"divider\"></div>\n            ");
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "landscapeCardListView");
            // While loading is still pending the header and divider already render, with an empty
            // card list.
            if (ModeratedEntities != null && ModeratedEntities.Count > 0)
            {
                foreach (ModeratedEntity moderated in ModeratedEntities)
                {
                    builder.OpenElement(10, "a");
                    builder.AddAttribute(11, "class", "addCard");
                    // Each card links to the edit page for that entity by appending its Id, so an
                    // Id of 42 gives "/moderatededit/42".
                    builder.AddAttribute(12, "href", "/moderatededit/" + moderated.Id);
                    builder.OpenElement(13, "div");
                    builder.AddAttribute(14, "class", "portraitListCard");

                    // Only these five types get an image; any other entity type falls through with
                    // no image and no error. Each case passes a different start sequence because
                    // RenderCardImage uses six numbers from it. For example, 15 covers 15 to 20,
                    // 21 covers 21 to 26, and Outing's 39 covers 39 to 44. This keeps sequence
                    // numbers unique per code position, which Blazor's diffing relies on, and
                    // leaves 45 as the next free number.
                    switch (moderated.Entity)
                    {
                        case Experience experience:
                            RenderCardImage(builder, 15, experience.ImageUrls, ImageUrls.ImageType.Portrait);
                            break;
                        case BusinessLocation location:
                            RenderCardImage(builder, 21, location.ImageUrls, ImageUrls.ImageType.Portrait);
                            break;
                        case Gathering gathering:
                            RenderCardImage(builder, 27, gathering.ImageUrls, ImageUrls.ImageType.Portrait);
                            break;
                        case Sound sound:
                            RenderCardImage(builder, 33, sound.ImageUrls, ImageUrls.ImageType.Portrait);
                            break;
                        case Outing outing:
                            // Outing is the one type drawn with a landscape image; the others use
                            // portrait.
                            RenderCardImage(builder, 39, outing.ImageUrls, ImageUrls.ImageType.Landscape);
                            break;
                    }

                    builder.AddMarkupContent(45, "<div class=\"background-fullscreen background-darken\"></div>\n                                ");
                    builder.OpenElement(46, "div");
                    builder.AddAttribute(47, "class", "cardText verticalGroup tinyGap");

                    // Same type test as the image switch. An unlisted type gets no title h3, but
                    // the text div still opens and closes.
                    switch (moderated.Entity)
                    {
                        case Experience experience:
                            builder.OpenElement(48, "h3");
                            builder.AddAttribute(49, "class", "cardTitle text-shadow");
                            builder.AddContent(50, experience.NameLoc.Get(CurrentLanguage));
                            builder.CloseElement();
                            break;
                        case BusinessLocation location:
                            builder.OpenElement(51, "h3");
                            builder.AddAttribute(52, "class", "cardTitle text-shadow");
                            builder.AddContent(53, location.NameLoc.Get(CurrentLanguage));
                            builder.CloseElement();
                            break;
                        case Gathering gathering:
                            builder.OpenElement(54, "h3");
                            builder.AddAttribute(55, "class", "cardTitle text-shadow");
                            builder.AddContent(56, gathering.NameLoc.Get(CurrentLanguage));
                            builder.CloseElement();
                            break;
                        case Sound sound:
                            builder.OpenElement(57, "h3");
                            builder.AddAttribute(58, "class", "cardTitle text-shadow");
                            builder.AddContent(59, sound.NameLoc.Get(CurrentLanguage));
                            builder.CloseElement();
                            break;
                        case Outing outing:
                            builder.OpenElement(60, "h3");
                            builder.AddAttribute(61, "class", "cardTitle text-shadow");
                            builder.AddContent(62, outing.NameLoc.Get(CurrentLanguage));
                            builder.CloseElement();
                            break;
                    }

                    builder.OpenElement(63, "span");
                    builder.AddAttribute(64, "class", "caption2 horizontalGroup tinyGap");
                    builder.AddAttribute(65, "style", "color: var(--neutrals-6)");
                    // Unlike the entity switches, an unlisted status value throws during
                    // rendering, which fails the whole render.
                    switch (moderated.Status)
                    {
                        case ModeratedEntity.ModeratedStatus.Approved:
                            builder.AddMarkupContent(66, "<span class=\"ti ti-circle-check\" style=\"color: var(--neutrals-6)\"></span>");
                            break;
                        case ModeratedEntity.ModeratedStatus.Rejected:
                            builder.AddMarkupContent(67, "<span class=\"ti ti-circle-x\" style=\"color: var(--neutrals-6)\"></span>");
                            break;
                        case ModeratedEntity.ModeratedStatus.Pending:
                            builder.AddMarkupContent(68, "<span class=\"ti ti-clock\" style=\"color: var(--neutrals-6)\"></span>");
                            break;
                        case ModeratedEntity.ModeratedStatus.Draft:
                            builder.AddMarkupContent(69, "<span class=\"ti ti-file\" style=\"color: var(--neutrals-6)\"></span>");
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                    // The resource key is the enum name in upper case, so Pending looks up
                    // "PENDING" in the enum localizer.
                    builder.AddContent(70, Loc[moderated.Status.ToString().ToUpper()].Value);
                    // These four closes end, in order, the caption span, the cardText div, the
                    // portraitListCard div and the anchor.
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            // Closes the landscapeCardListView div and then the outer viewPage div.
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Emits a full-size background div around an ImageDisplayDiv. It uses sequence through
        /// sequence + 5, so callers must leave six free numbers per call site.
        /// </summary>
        private static void RenderCardImage(RenderTreeBuilder builder, int sequence, ImageUrls imageUrls, ImageUrls.ImageType type)
        {
            builder.OpenElement(sequence, "div");
            builder.AddAttribute(sequence + 1, "class", "background-fullscreen");
            builder.OpenComponent<ImageDisplayDiv>(sequence + 2);
            builder.AddAttribute(sequence + 3, "ImageUrls", imageUrls);
            builder.AddAttribute(sequence + 4, "Type", type);
            builder.AddAttribute(sequence + 5, "Class", "soundCardSmall");
            builder.CloseComponent();
            builder.CloseElement();
        }

        protected override async Task OnInitializedAsync()
        {
            // An unauthenticated user gets no data load, and ModeratedEntities stays null.
            if (!await DataHandler.IsUserAuthenticated())
            {
                return;
            }
            // The load must finish before AllModeratedEntities is read below, or the filter would
            // see stale or empty data.
            await DataHandler.Load(CosmosEntityType.Moderated);

            // Items flagged IsGarbage are dropped, and ToList gives the page its own list.
            ModeratedEntities = this.DataHandler.AllModeratedEntities.Where(m => !m.IsGarbage).ToList();
        }

        public Language CurrentLanguage { get; set; }
        [Inject]
        private IStringLocalizer<EnumLocalization> Loc { get; set; }
        [Inject]
        private DataBaseHandler DataHandler { get; set; }
        
    }
}
