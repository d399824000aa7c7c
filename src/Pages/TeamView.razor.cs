/*
 * Renders a read-only view of one team: its logo, name, link text, supporting logos and address,
 * with a button that leads to the team's edit page. OnInitializedAsync stops early for a user who
 * is not authenticated. Otherwise it loads team entities through the injected DataBaseHandler and,
 * unless a TeamData parameter was passed in, looks the team up by the route's TeamId.
 * BuildRenderTree draws only the two top bars until TeamData is non-null, so the cards appear on
 * the render that follows loading. Back and EditTeam both move away from the page through the
 * injected NavigationManager.
 */
using Culture_Models.Models;
using static Culture_Models.Models.ImageUrls;
using SolbeVan.Client.Handlers;
using SolbeVan.Client.Localization;
using SolbeVan.Client.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Net.Http.Json;
using System.Text.Json.Serialization;
using static SolbeVan.Client.Localization.GeneralLocalization;

namespace SolbeVan.Client.Pages
{
    /// <summary>
    /// Page for viewing a team's details.
    /// </summary>
    [Authorize]
    [Route("/teams/view/{TeamId}")]
    public class TeamView : ComponentBase
    {
        /// <summary>
        /// Builds the page markup.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The outer mainView div and the inner list-spacer div opened here stay open through
            // the whole method. The two CloseElement calls at the end close them, whether or not
            // the team cards render.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "mainView");
            builder.OpenComponent<MobileViewTopBar>(2);
            builder.AddAttribute(3, "OnClose", EventCallback.Factory.Create(this, Back));
            builder.CloseComponent();
            builder.AddMarkupContent(4, "\n    ");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "list-spacer viewVertical viewPage");
            builder.OpenComponent<DesktopViewTopBar>(7);
            builder.AddAttribute(8, "OnClose", EventCallback.Factory.Create(this, Back));
            builder.CloseComponent();

            // While TeamData is null, only the two top bars render and no loader is shown. This
            // covers the time before loading finishes, a user who is not authenticated, and an id
            // that matches no team.
            if (TeamData != null)
            {
                builder.OpenElement(9, "div");
                builder.AddAttribute(10, "class", "cardView");
                builder.OpenElement(11, "div");
                builder.AddAttribute(12, "class", "horizontalCardViewLayout mediumPadding smallGap");
                builder.OpenComponent<ImageDisplayDiv>(13);
                builder.AddAttribute(14, "Type", ImageType.Logo);
                // LogoUrl reads TeamData.LogoUrl and falls back to an empty string when it is
                // null.
                builder.AddAttribute(15, "ImageUrl", LogoUrl);
                builder.AddAttribute(16, "Class", "soundCardSmallAuto imageBorder");
                builder.CloseComponent();
                builder.AddMarkupContent(17, "\n                    ");
                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "class", "horizontalViewCardDetails");
                builder.OpenElement(20, "div");
                builder.AddAttribute(21, "class", "cardViewTitle");
                builder.OpenElement(22, "h1");
                builder.AddContent(23, TeamData.Name);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(24, "\n                        ");
                builder.OpenElement(25, "p");
                builder.AddAttribute(26, "class", "grow fullWidth");
                // The link is written as plain text content, not as an anchor, and it is an empty
                // string when the team has none.
                builder.AddContent(27, LinkUrl);
                builder.CloseElement();
                builder.AddMarkupContent(28, "\n                        ");
                builder.OpenElement(29, "button");
                builder.AddAttribute(30, "class", "button regular primary");
                builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, EditTeam));
                builder.AddContent(32, GeneralLocalization.TeamEdit);
                builder.CloseElement();
                // These three closes end the details div, the horizontal layout div and the first
                // cardView, in that order.
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.AddMarkupContent(33, "\n            ");
                builder.OpenElement(34, "div");
                builder.AddAttribute(35, "class", "cardView");
                builder.OpenElement(36, "div");
                builder.AddAttribute(37, "class", "horizontalCardViewLayout  verticalGroup");
                builder.OpenElement(38, "div");
                builder.AddAttribute(39, "class", "horizontalGroup smallGap grow fullWidth mediumPadding");
                builder.OpenElement(40, "h4");
                builder.AddContent(41, GeneralLocalization.SupportingLogos);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(42, "\n                    ");
                builder.OpenElement(43, "div");
                builder.AddAttribute(44, "class", "subList");
                builder.OpenElement(45, "div");
                builder.AddAttribute(46, "class", "horizontalGroup smallGap mediumPadding");

                // OnInitializedAsync replaces a null SupportedLogoUrls with an empty list so this
                // loop can run. With an empty list, the subList div renders empty under its
                // heading.
                foreach (SupportedLogoUrls logo in TeamData.SupportedLogoUrls)
                {
                    // Every iteration reuses sequence numbers 47 to 56. Because no key is set, the
                    // renderer matches logo entries by their position in the list.
                    builder.OpenElement(47, "div");
                    builder.AddAttribute(48, "class", "verticalGroup smallGap grow");
                    builder.OpenComponent<ImageDisplayDiv>(49);
                    builder.AddAttribute(50, "Type", ImageType.Logo);
                    builder.AddAttribute(51, "ImageUrl", logo.LogoUrl);
                    builder.AddAttribute(52, "Class", "soundCardSmallAuto imageBorder");
                    builder.CloseComponent();
                    builder.AddMarkupContent(53, "\n                                    ");
                    builder.OpenElement(54, "span");
                    builder.AddAttribute(55, "class", "grow");
                    builder.AddContent(56, logo.CompanyName);
                    builder.CloseElement();
                    builder.CloseElement();
                }

                // These four closes end the horizontalGroup div, the subList div, the layout div
                // and the second cardView.
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.AddMarkupContent(57, "\n            ");
                builder.OpenElement(58, "div");
                builder.AddAttribute(59, "class", "cardView");
                builder.OpenElement(60, "div");
                builder.AddAttribute(61, "class", "horizontalCardViewLayout");
                builder.OpenComponent<AddressDiv>(62);
                builder.AddAttribute(63, "Address", TeamData.Address);
                builder.AddAttribute(64, "Editable", false);
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
            }

            // These close the list-spacer div and then the mainView div that were opened at the
            // top of the method.
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Gets or sets the team ID.
        /// </summary>
        [Parameter]
        public string? TeamId { get; set; }

        /// <summary>
        /// Gets or sets the team data.
        /// </summary>
        [Parameter]
        public TeamData? TeamData { get; set; }

        /// <summary>
        /// Initializes the component and loads team data.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // When the user is not authenticated nothing is loaded, so a null TeamData stays null
            // and only the top bars render.
            if (!await DataHandler.IsUserAuthenticated())
            {
                return;
            }

            // Team entities are loaded in the handler before any lookup by id below.
            await DataHandler.Load(CosmosEntityType.Team);

            // A TeamData passed in as a parameter is used as it is, with no lookup and no
            // InitialTeamData snapshot.
            if (TeamData == null)
            {
                if (string.IsNullOrEmpty(TeamId))
                {
                    // With no id in the route, an empty TeamData is created. The cards then render
                    // with an empty name, link and logo.
                    TeamData = new();
                }
                else
                {
                    // If no team matches the id, TeamData stays null and the page keeps showing
                    // only the top bars.
                    var team = await DataHandler.GetTeamById(TeamId);

                    if (team != null)
                    {
                        // InitialTeamData holds the fetched team as serialized by ToJson, and
                        // TeamData is set from DeepCopy rather than to the returned object itself.
                        InitialTeamData = team.ToJson();
                        TeamData = team.DeepCopy();
                    }
                }
            }

            // A null SupportedLogoUrls, whichever of the three paths produced TeamData, becomes an
            // empty list so the render loop can iterate it.
            if (TeamData != null && TeamData.SupportedLogoUrls == null)
            {
                TeamData.SupportedLogoUrls = new();
            }
        }

        /// <summary>
        /// Gets or sets the initial team data.
        /// </summary>
        string InitialTeamData { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the logo URL.
        /// </summary>
        string? LogoUrl { get => TeamData?.LogoUrl ?? string.Empty; set { if (TeamData != null) { TeamData.LogoUrl = value; } } }

        /// <summary>
        /// Gets or sets the link URL.
        /// </summary>
        public string? LinkUrl { get => TeamData?.LinkUrl ?? string.Empty; set { if (TeamData != null) { TeamData.LinkUrl = value; } } }

        /// <summary>
        /// Gets or sets a value indicating whether the component is processing.
        /// </summary>
        public bool IsProcessing { get; set; } = false;

        /// <summary>
        /// Gets or sets a value indicating whether the component has made edits.
        /// </summary>
        public bool HasEdited { get; set; } = false;

        /// <summary>
        /// Navigates back to the previous page.
        /// </summary>
        private void Back()
        {
            // Admins return to the admin team list and everyone else goes to the account page. The
            // false argument leaves forceLoad off, so navigation stays within the client-side
            // router.
            if (DataHandler.IsAdmin)
            {
                Navigation.NavigateTo("admin/teams", false);
            }
            else
            {
                Navigation.NavigateTo("account", false);
            }
        }

        /// <summary>
        /// Navigates to the edit team page.
        /// </summary>
        private void EditTeam()
        {
            // Without a team there is no id to build the edit route from, so the click does
            // nothing.
            if (TeamData == null)
            {
                return;
            }

            // The route uses TeamData.Id rather than the TeamId route parameter, so a TeamData
            // passed in directly is edited under its own id.
            Navigation.NavigateTo($"teams/edit/{TeamData.Id}");
        }

        /// <summary>
        /// Gets or sets the navigation manager.
        /// </summary>
        [Inject]
        NavigationManager Navigation { get; set; } = default!;

        /// <summary>
        /// Gets or sets the database handler.
        /// </summary>
        [Inject]
        DataBaseHandler DataHandler { get; set; } = default!;
    }
}
