/*
 * Lists every team for admins. On start it checks that the user is signed in, loads teams through
 * DataHandler and takes the handler's AllTeams list. The table renders one row per team, showing
 * the team's name and a View button. That button navigates to the team's page under teams/view
 * using the team's Id.
 */
#pragma warning disable CS1591
using System.Collections.Generic;
using System.Threading.Tasks;
using Culture_Models.Models;
using SolbeVan.Client.Handlers;
using SolbeVan.Client.Localization;
using SolbeVan.Client.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace SolbeVan.Client.Pages
{
    [Authorize(Policy = "Admin")]
    [Route("/admin/teams")]
    public class Teams : ComponentBase
    {
        [Inject]
        private NavigationManager Navigation { get; set; }

        [Inject]
        private DataBaseHandler DataHandler { get; set; }

        /// <summary>
        /// Starts as an empty list, so the first render, and any render for a user who is not
        /// signed in, shows only the header row without failing.
        /// </summary>
        private List<TeamData> AllTeams { get; set; } = new List<TeamData>();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder => titleBuilder.AddContent(2, GeneralLocalization.Teams)));
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\n\n");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "list-spacer viewPage");

            builder.OpenComponent<PageHeader>(6);
            builder.AddAttribute(7, "Header", GeneralLocalization.Teams);
            builder.AddAttribute(8, "ShowButton", false);
            builder.CloseComponent();
            builder.AddMarkupContent(9, "\n    ");

            builder.OpenElement(10, "table");
            builder.AddAttribute(11, "class", "table");

            builder.OpenElement(12, "thead");
            builder.AddAttribute(13, "class", "tableHead");
            builder.OpenElement(14, "tr");
            builder.OpenElement(15, "th");
            builder.AddContent(16, GeneralLocalization.Name);
            builder.CloseElement();
            builder.AddMarkupContent(17, "\n            ");
            builder.OpenElement(18, "th");
            builder.AddContent(19, GeneralLocalization.Action);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(20, "\n        ");

            builder.OpenElement(21, "tbody");
            builder.AddAttribute(22, "class", "tableBody");
            // Each View closure captures that iteration's own team variable, so each button opens
            // its own team. Sequence numbers 23 to 33 repeat for every row.
            foreach (TeamData team in AllTeams)
            {
                builder.OpenElement(23, "tr");
                builder.OpenElement(24, "td");
                builder.AddAttribute(25, "class", "verticalCenter");
                builder.AddContent(26, team.Name);
                builder.CloseElement();
                builder.AddMarkupContent(27, "\n                ");
                builder.OpenElement(28, "td");
                builder.AddAttribute(29, "class", "horizontalGroup smallGap");
                builder.OpenElement(30, "button");
                builder.AddAttribute(31, "class", "button regular secondary");
                builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => View(team)));
                builder.AddContent(33, GeneralLocalization.View);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        protected override async Task OnInitializedAsync()
        {
            if (!await DataHandler.IsUserAuthenticated())
            {
                return;
            }

            await DataHandler.Load(CosmosEntityType.Team);
            // The assignment takes whatever list DataHandler.AllTeams returns after Load. The
            // render that follows initialization draws the rows.
            AllTeams = DataHandler.AllTeams;
        }

        private void View(TeamData team)
        {
            // The relative path resolves against the app's base URI. forceLoad false keeps
            // navigation inside the app, and replace false adds a history entry so Back returns to
            // this list.
            Navigation.NavigateTo("teams/view/" + team.Id, false, false);
        }
    }
}
#pragma warning restore CS1591
