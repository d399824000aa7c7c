/*
 * Shows an admin-only table of every user, with display name, email, company, team name and role,
 * plus Edit and Remove buttons on each row. OnInitializedAsync loads teams and user claims through
 * DataBaseHandler and then takes the handler's AllUsers and AllTeams lists. Until AllUsers has
 * entries, a Loader stands in for the table. Edit and Delete both set the shared User property and
 * unhide a popup. The delete popup's confirm runs DeleteUserConfirmed, which sends the delete and
 * then either re-reads AllUsers from the handler or opens the HttpError popup with the response.
 * The three popups render on every pass and are shown or hidden only through their Hidden flags.
 */
using Culture_Models.Models;
using SolbeVan.Client.Handlers;
using SolbeVan.Client.Localization;
using SolbeVan.Client.Models;
using SolbeVan.Client.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using static SolbeVan.Client.Handlers.SharedConstants;
using static SolbeVan.Client.Localization.GeneralLocalization;

namespace SolbeVan.Client.Pages
{
    /// <summary>
    /// Page for managing users in the Admin section.
    /// </summary>
    [Authorize(Policy = "Admin")]
    [Route("/admin/users")]
    public class Users : ComponentBase
    {
        /// <summary>
        /// Builds the page markup.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // PageTitle gets its text through a ChildContent fragment. Sequence number 2 belongs
            // to that inner fragment's builder, not to the page's.
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder => titleBuilder.AddContent(2, GeneralLocalization.Users)));
            builder.CloseComponent();

            // An empty AllUsers shows the Loader instead of the table. So an unauthenticated
            // visit, or a store with no users, keeps showing the Loader rather than an empty
            // table.
            if (AllUsers.Count > 0)
            {
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "list-spacer viewPage");
                builder.OpenComponent<PageHeader>(5);
                builder.AddAttribute(6, "Header", GeneralLocalization.Users);
                builder.AddAttribute(7, "ShowButton", false);
                builder.CloseComponent();
                builder.AddMarkupContent(8, "\n        ");
                builder.OpenElement(9, "table");
                builder.AddAttribute(10, "class", "table");
                builder.OpenElement(11, "thead");
                builder.AddAttribute(12, "class", "tableHead");
                builder.OpenElement(13, "tr");
                builder.OpenElement(14, "th");
                builder.AddContent(15, GeneralLocalization.DisplayName);
                builder.CloseElement();
                builder.AddMarkupContent(16, "\n                ");
                builder.OpenElement(17, "th");
                builder.AddContent(18, GeneralLocalization.Email);
                builder.CloseElement();
                builder.AddMarkupContent(19, "\n                ");
                builder.OpenElement(20, "th");
                builder.AddContent(21, GeneralLocalization.Company);
                builder.CloseElement();
                builder.AddMarkupContent(22, "\n                ");
                builder.OpenElement(23, "th");
                builder.AddContent(24, GeneralLocalization.Team);
                builder.CloseElement();
                builder.AddMarkupContent(25, "\n                ");
                builder.OpenElement(26, "th");
                builder.AddContent(27, GeneralLocalization.Role);
                builder.CloseElement();
                builder.AddMarkupContent(28, "\n                ");
                builder.OpenElement(29, "th");
                builder.AddContent(30, GeneralLocalization.Action);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(31, "\n            ");
                builder.OpenElement(32, "tbody");
                builder.AddAttribute(33, "class", "tableBody");

                // Each row's button lambdas capture that iteration's user. Clicking Edit or Remove
                // on a row therefore passes that row's UserClaims, not the last one in the list.
                foreach (UserClaims user in AllUsers)
                {
                    builder.OpenElement(34, "tr");
                    builder.OpenElement(35, "td");
                    builder.AddAttribute(36, "class", "verticalCenter");
                    builder.AddContent(37, user.DisplayName);
                    builder.CloseElement();
                    builder.AddMarkupContent(38, "\n                    ");
                    builder.OpenElement(39, "td");
                    builder.AddAttribute(40, "class", "verticalCenter");
                    builder.AddContent(41, user.Email);
                    builder.CloseElement();
                    builder.AddMarkupContent(42, "\n                    ");
                    builder.OpenElement(43, "td");
                    builder.AddAttribute(44, "class", "verticalCenter");
                    builder.AddContent(45, user.CompanyName);
                    builder.CloseElement();
                    builder.AddMarkupContent(46, "\n                    ");
                    builder.OpenElement(47, "td");
                    builder.AddAttribute(48, "class", "verticalCenter");
                    // The team id is resolved by a linear search of Teams for each row. For
                    // example, a user whose Team is an id absent from the loaded teams, or is
                    // null, shows the literal text none.
                    builder.AddContent(49, Teams.FirstOrDefault(t => t.Id == user.Team)?.Name ?? "none");
                    builder.CloseElement();
                    builder.AddMarkupContent(50, "\n                    ");
                    builder.OpenElement(51, "td");
                    builder.AddAttribute(52, "class", "verticalCenter");
                    builder.AddContent(53, user.Role);
                    builder.CloseElement();
                    builder.AddMarkupContent(54, "\n                    ");
                    builder.OpenElement(55, "td");
                    builder.AddAttribute(56, "class", "horizontalGroup smallGap");
                    builder.OpenElement(57, "button");
                    builder.AddAttribute(58, "class", "button regular secondary");
                    builder.AddAttribute(59, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Edit(user)));
                    builder.AddContent(60, GeneralLocalization.Edit);
                    builder.CloseElement();
                    builder.AddMarkupContent(61, "\n                        ");
                    builder.OpenElement(62, "button");
                    builder.AddAttribute(63, "class", "button regular danger");
                    builder.AddAttribute(64, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(user)));
                    builder.AddContent(65, GeneralLocalization.Remove);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }

                // These three closes end the tbody, the table and the list-spacer div.
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenComponent<Loader>(66);
                builder.CloseComponent();
            }

            // The popups sit outside the if, so they render whether the table or the Loader is
            // shown. Their Hidden flags start true, so none is visible at first.
            builder.OpenComponent<EditUserPopup>(67);
            builder.AddAttribute(68, "User", User);
            builder.AddAttribute(69, "Hidden", EditPopupHidden);
            // Closing only hides the popup. User keeps pointing at the last chosen user until Edit
            // or Delete sets another one.
            builder.AddAttribute(70, "CloseCallback", EventCallback.Factory.Create(this, () => { EditPopupHidden = true; }));
            builder.CloseComponent();
            builder.AddMarkupContent(71, "\n\n");
            builder.OpenComponent<DeletePopup>(72);
            builder.AddAttribute(73, "Hidden", DeletePopupHidden);
            // Before any user has been chosen, User is null and the name passed is an empty
            // string.
            builder.AddAttribute(74, "Name", User?.DisplayName ?? "");
            builder.AddAttribute(75, "CloseCallback", EventCallback.Factory.Create(this, () => { DeletePopupHidden = true; }));
            // Confirming runs DeleteUserConfirmed. IsProcessing is passed down so the popup
            // receives the value that method sets around the request.
            builder.AddAttribute(76, "Delete", EventCallback.Factory.Create(this, DeleteUserConfirmed));
            builder.AddAttribute(77, "IsProcessing", IsProcessing);
            builder.CloseComponent();
            builder.AddMarkupContent(78, "\n\n");
            builder.OpenComponent<HttpError>(79);
            builder.AddAttribute(80, "ErrorHidden", HttpErrorHidden);
            builder.AddAttribute(81, "HttpResponseMessage", HttpErrorResult);
            // Closing the error popup runs OnCloseHttpError, which first invokes any action stored
            // by HttpErrorOccurred.
            builder.AddAttribute(82, "CloseCallback", EventCallback.Factory.Create<MouseEventArgs>(this, OnCloseHttpError));
            builder.CloseComponent();
        }

        /// <summary>
        /// Gets or sets the database handler.
        /// </summary>
        [Inject]
        DataBaseHandler DataHandler { get; set; } = default!;

        /// <summary>
        /// Gets or sets the list of all users.
        /// </summary>
        List<UserClaims> AllUsers { get; set; } = new();

        /// <summary>
        /// Gets or sets a value indicating whether the delete popup is hidden.
        /// </summary>
        public bool DeletePopupHidden { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether the edit popup is hidden.
        /// </summary>
        bool EditPopupHidden { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether the component is processing.
        /// </summary>
        public bool IsProcessing { get; set; } = false;

        /// <summary>
        /// Gets or sets the list of teams.
        /// </summary>
        List<TeamData> Teams { get; set; } = new();

        /// <summary>
        /// Gets or sets the user being edited or deleted.
        /// </summary>
        UserClaims? User { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the http error message is hidden.
        /// </summary>
        public bool HttpErrorHidden { get; set; } = true;

        /// <summary>
        /// Gets or sets the http response content.
        /// </summary>
        SyncRequestResponse HttpErrorResult { get; set; } = default!;

        /// <summary>
        /// Initializes the component.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // A user who is not authenticated leaves AllUsers empty, so the Loader keeps showing.
            if (!await DataHandler.IsUserAuthenticated())
            {
                return;
            }

            // Teams are loaded together with the user claims so the team column can turn each
            // user's Team id into a name.
            await DataHandler.Load(CosmosEntityType.Team, CosmosEntityType.UserClaims);
            // AllUsers and Teams are set to the handler's list objects rather than to new lists.
            // After a successful delete, AllUsers is read from the handler again.
            AllUsers = DataHandler.AllUsers;
            Teams = DataHandler.AllTeams;
        }

        /// <summary>
        /// Opens the edit popup for a user.
        /// </summary>
        /// <param name="user">The user to edit.</param>
        private void Edit(UserClaims user)
        {
            // User is set before the popup is unhidden, so the render requested by StateHasChanged
            // passes this user to EditUserPopup.
            User = user;
            EditPopupHidden = false;
            StateHasChanged();
        }

        /// <summary>
        /// Opens the delete popup for a user.
        /// </summary>
        /// <param name="user">The user to delete.</param>
        private void Delete(UserClaims user)
        {
            // The delete popup takes its Name from User, so User must be set before
            // DeletePopupHidden is cleared.
            User = user;
            DeletePopupHidden = false;
            StateHasChanged();
        }

        /// <summary>
        /// Deletes a user.
        /// </summary>
        private async void DeleteUserConfirmed()
        {
            // With no user selected there is nothing to delete, and the popup is left as it is.
            if (User is null)
            {
                return;
            }

            // IsProcessing stays true while the delete request is awaited and is reset to false on
            // both the failure and the success path.
            IsProcessing = true;
            var response = await DataHandler.DeleteCosmosEntity(User);

            // On failure, the delete popup closes first and the HttpError popup then opens with
            // the response. No close action is passed, so closing the error only hides it.
            if (!response.IsSuccess())
            {
                IsProcessing = false;
                DeletePopupHidden = true;
                HttpErrorOccurred(response);
                return;
            }

            // On success, the table is re-read from the handler's AllUsers, the popup is closed,
            // and a render is requested to show the shorter list.
            AllUsers = DataHandler.AllUsers;
            IsProcessing = false;
            DeletePopupHidden = true;
            StateHasChanged();
        }

        /// <summary>
        /// Stores an optional action to run when the error popup closes, sets the response that the
        /// HttpError component is given, unhides the popup and requests a render.
        /// </summary>
        private void HttpErrorOccurred(SyncRequestResponse httpResponse, Action? onClose = null)
        {
            OnCloseHttp = onClose;
            HttpErrorResult = httpResponse;
            HttpErrorHidden = false;
            StateHasChanged();
        }

        /// <summary>
        /// Holds the action handed to HttpErrorOccurred. Each call to that method replaces it,
        /// including with null.
        /// </summary>
        Action? OnCloseHttp { get; set; }

        /// <summary>
        /// Runs the stored action, then clears it so it runs at most once for that error, and hides
        /// the popup.
        /// </summary>
        private void OnCloseHttpError()
        {
            OnCloseHttp?.Invoke();
            OnCloseHttp = null;
            HttpErrorHidden = true;
        }
    }
}
