/*
 * Shows and edits one team's details. When the page starts it checks that the user is signed in
 * and loads teams through DataHandler. It then either creates a blank team or fetches the team by
 * TeamId, keeping a JSON snapshot of the fetched team and editing a deep copy of it. The rendered
 * form binds the name, the links, the supported logo rows and the address to TeamData. Each
 * field's blur event runs CheckForChanges, which compares the current JSON with the snapshot to
 * turn the save buttons on or off. SaveAndReturn checks the required fields, syncs a copy of the
 * team, and then either shows the HTTP error popup or calls Back.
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
    [Authorize]
    [Route("/teams/join/{teamId}")]
    public partial class TeamJoin : ComponentBase
    {
        /// <summary>
        /// Set to true only when OnInitializedAsync creates a blank team. It hides the delete
        /// button on both edit bars and is passed to SyncCosmosEntity. A successful save clears it,
        /// so a later save of the same instance passes false.
        /// </summary>
        private bool _newTeam;

        [Parameter]
        public string TeamId { get; set; }

        [Parameter]
        public TeamData TeamData { get; set; }

        [Inject]
        private NavigationManager Navigation { get; set; }

        [Inject]
        private DataBaseHandler DataHandler { get; set; }

        /// <summary>
        /// Holds the JSON of the fetched team, taken before the deep copy is made, and
        /// CheckForChanges compares against it. It keeps its empty initial value for a new team,
        /// when the lookup returns null, or when TeamData arrives as a parameter.
        /// </summary>
        private string InitialTeamData { get; set; } = string.Empty;

        public bool IsProcessing { get; set; }

        public bool HasEdited { get; set; }

        public SharedConstants.SyncRequestResponse HttpErrorResult { get; set; }

        public bool HttpErrorHidden { get; set; } = true;

        /// <summary>
        /// Lets the input bind while TeamData is null: the getter returns an empty string and the
        /// setter discards the value.
        /// </summary>
        private string LogoUrl
        {
            get => TeamData?.LogoUrl ?? string.Empty;
            set
            {
                if (TeamData != null)
                {
                    TeamData.LogoUrl = value;
                }
            }
        }

        /// <summary>
        /// Uses the same null-tolerant wrapping as LogoUrl, but for TeamData.LinkUrl.
        /// </summary>
        public string LinkUrl
        {
            get => TeamData?.LinkUrl ?? string.Empty;
            set
            {
                if (TeamData != null)
                {
                    TeamData.LinkUrl = value;
                }
            }
        }

        /// <summary>
        /// Each sequence number marks a fixed position in this method, and the loop reuses 63 to 83
        /// for every row. The renderer diffs by these positions, so a number must not change
        /// between renders or move to a different element.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "mainView");

            // The mobile top bar and the desktop bar below get the same state and the same Back,
            // Save and Remove callbacks, so both layouts behave alike.
            builder.OpenComponent<MobileEditTopBar>(2);
            builder.AddAttribute(3, "IsProcessing", IsProcessing);
            builder.AddAttribute(4, "SaveButtonEnabled", HasEdited);
            builder.AddAttribute(5, "HideDeleteButton", _newTeam);
            builder.AddAttribute(6, "Back", EventCallback.Factory.Create(this, Back));
            builder.AddAttribute(7, "Save", EventCallback.Factory.Create(this, SaveAndReturn));
            builder.AddAttribute(8, "Remove", EventCallback.Factory.Create(this, ShowDeletePopup));
            builder.CloseComponent();
            builder.AddMarkupContent(9, "\n    ");

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "list-spacer viewVertical viewPage");

            builder.OpenComponent<DesktopEditBar>(12);
            builder.AddAttribute(13, "IsProcessing", IsProcessing);
            builder.AddAttribute(14, "SaveButtonEnabled", HasEdited);
            builder.AddAttribute(15, "HideDeleteButton", _newTeam);
            builder.AddAttribute(16, "Back", EventCallback.Factory.Create(this, Back));
            builder.AddAttribute(17, "Save", EventCallback.Factory.Create(this, SaveAndReturn));
            builder.AddAttribute(18, "Remove", EventCallback.Factory.Create(this, ShowDeletePopup));
            builder.CloseComponent();

            // The cards render only after TeamData is set. Until OnInitializedAsync finishes, or
            // when the user is not signed in, only the bars and popups appear.
            if (TeamData != null)
            {
                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "class", "cardView");
                builder.OpenElement(21, "div");
                builder.AddAttribute(22, "class", "horizontalCardViewLayout mediumPadding");
                builder.OpenElement(23, "div");
                builder.AddAttribute(24, "class", "verticalGroup smallGap grow");

                builder.OpenElement(25, "h3");
                builder.AddAttribute(26, "class", "fullWidth");
                builder.AddContent(27, GeneralLocalization.Team);
                builder.CloseElement();
                builder.AddMarkupContent(28, "\n                        ");

                builder.OpenElement(29, "input");
                builder.AddAttribute(30, "class", "lineInput");
                builder.AddAttribute(31, "type", "text");
                builder.AddAttribute(32, "placeholder", GeneralLocalization.Name);
                // Each field writes into TeamData through its onchange binder. Its onblur
                // recomputes HasEdited through CheckForChanges, so the save buttons follow the
                // field.
                builder.AddAttribute(33, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, CheckForChanges));
                builder.AddAttribute(34, "value", BindConverter.FormatValue(TeamData.Name));
                builder.AddAttribute(35, "onchange", EventCallback.Factory.CreateBinder(this, value => TeamData.Name = value, TeamData.Name));
                // Tells the renderer that the onchange binder updates the element's value
                // attribute, which keeps the DOM value in step with TeamData.Name.
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.AddMarkupContent(36, "\n                        ");

                builder.OpenElement(37, "input");
                builder.AddAttribute(38, "class", "lineInput");
                builder.AddAttribute(39, "type", "text");
                builder.AddAttribute(40, "placeholder", GeneralLocalization.LinkUrl);
                builder.AddAttribute(41, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, CheckForChanges));
                builder.AddAttribute(42, "value", BindConverter.FormatValue(LinkUrl));
                builder.AddAttribute(43, "onchange", EventCallback.Factory.CreateBinder(this, value => LinkUrl = value, LinkUrl));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.AddMarkupContent(44, "\n                        ");

                builder.OpenElement(45, "input");
                builder.AddAttribute(46, "class", "lineInput");
                builder.AddAttribute(47, "type", "text");
                builder.AddAttribute(48, "placeholder", GeneralLocalization.LogoUrl);
                builder.AddAttribute(49, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, CheckForChanges));
                builder.AddAttribute(50, "value", BindConverter.FormatValue(LogoUrl));
                builder.AddAttribute(51, "onchange", EventCallback.Factory.CreateBinder(this, value => LogoUrl = value, LogoUrl));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(52, "\n            ");

                builder.OpenElement(53, "div");
                builder.AddAttribute(54, "class", "cardView");
                builder.OpenElement(55, "div");
                builder.AddAttribute(56, "class", "horizontalCardViewLayout mediumPadding verticalGroup");
                builder.OpenElement(57, "div");
                builder.AddAttribute(58, "class", "verticalGroup smallGap grow");
                builder.AddMarkupContent(59, "<h3>SupportedLogoUrls</h3>\n                        ");
                builder.OpenElement(60, "div");
                builder.AddAttribute(61, "class", "ti ti-button-small ti-plus");
                // Appends an empty entry and recomputes HasEdited. The new row appears on the next
                // render.
                builder.AddAttribute(62, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddSupportedUrl));
                builder.CloseElement();
                builder.CloseElement();

                // A null list is replaced with an empty one while rendering. That render draws no
                // rows, and from then on AddSupportedUrl and RemoveSupportedUrlAt work on a list.
                if (TeamData.SupportedLogoUrls == null)
                {
                    TeamData.SupportedLogoUrls = new List<SupportedLogoUrls>();
                }
                else
                {
                    for (int i = 0; i < TeamData.SupportedLogoUrls.Count; i++)
                    {
                        // Copies i so that each closure gets its own value. If the closures
                        // captured i, they would all see its value after the loop. For example,
                        // with two rows, both trash buttons would call RemoveSupportedUrlAt(2).
                        int index = i;
                        builder.OpenElement(63, "div");
                        builder.AddAttribute(64, "class", "horizontalGroup tinyGap");

                        builder.OpenElement(65, "input");
                        builder.AddAttribute(66, "class", "lineInput");
                        builder.AddAttribute(67, "type", "text");
                        builder.AddAttribute(68, "placeholder", GeneralLocalization.Name);
                        builder.AddAttribute(69, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, CheckForChanges));
                        builder.AddAttribute(70, "value", BindConverter.FormatValue(TeamData.SupportedLogoUrls[index].CompanyName));
                        // The binder writes straight into the list entry at index, so the edit
                        // counts in CheckForChanges's JSON comparison.
                        builder.AddAttribute(71, "onchange", EventCallback.Factory.CreateBinder(this, value => TeamData.SupportedLogoUrls[index].CompanyName = value, TeamData.SupportedLogoUrls[index].CompanyName));
                        builder.SetUpdatesAttributeName("value");
                        builder.CloseElement();
                        builder.AddMarkupContent(72, "\n                                ");

                        builder.OpenElement(73, "input");
                        builder.AddAttribute(74, "class", "lineInput");
                        builder.AddAttribute(75, "type", "text");
                        builder.AddAttribute(76, "placeholder", GeneralLocalization.LogoUrl);
                        builder.AddAttribute(77, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, CheckForChanges));
                        builder.AddAttribute(78, "value", BindConverter.FormatValue(TeamData.SupportedLogoUrls[index].LogoUrl));
                        builder.AddAttribute(79, "onchange", EventCallback.Factory.CreateBinder(this, value => TeamData.SupportedLogoUrls[index].LogoUrl = value, TeamData.SupportedLogoUrls[index].LogoUrl));
                        builder.SetUpdatesAttributeName("value");
                        builder.CloseElement();
                        builder.AddMarkupContent(80, "\n                                ");

                        builder.OpenElement(81, "div");
                        builder.AddAttribute(82, "class", "ti ti-button-small ti-trash");
                        // Removing an entry shifts the later entries down one place. The next
                        // render rebuilds every row from the list, so the captured indexes match
                        // the positions again.
                        builder.AddAttribute(83, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveSupportedUrlAt(index)));
                        builder.CloseElement();

                        builder.CloseElement();
                    }
                }

                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(84, "\n            ");

                builder.OpenElement(85, "div");
                builder.AddAttribute(86, "class", "cardView");
                builder.OpenElement(87, "div");
                builder.AddAttribute(88, "class", "horizontalCardViewLayout");
                builder.OpenComponent<AddressDiv>(89);
                builder.AddAttribute(90, "Address", TeamData.Address);
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();

            // The popup is hidden while DeletePopupHidden is true, and its close callback sets
            // that flag back to true. Name uses ?. because the popup renders even while TeamData
            // is null.
            builder.OpenComponent<DeletePopup>(91);
            builder.AddAttribute(92, "Hidden", DeletePopupHidden);
            builder.AddAttribute(93, "CloseCallback", EventCallback.Factory.Create(this, () => { DeletePopupHidden = true; }));
            builder.AddAttribute(94, "Delete", EventCallback.Factory.Create(this, DeleteTeam));
            builder.AddAttribute(95, "Name", TeamData?.Name);
            builder.CloseComponent();

            // Shows the failed result stored by SaveAndReturn while HttpErrorHidden is false.
            // Closing the popup sets the flag back to true.
            builder.OpenComponent<HttpError>(96);
            builder.AddAttribute(97, "ErrorHidden", HttpErrorHidden);
            builder.AddAttribute(98, "HttpResponseMessage", HttpErrorResult);
            builder.AddAttribute(99, "CloseCallback", EventCallback.Factory.Create<MouseEventArgs>(this, () => { HttpErrorHidden = true; }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Teams are loaded before GetTeamById is called. If the user is not signed in, the method
        /// returns early and TeamData stays null, so no form renders. A TeamData passed in as a
        /// parameter skips both the lookup and the snapshot.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            if (!await DataHandler.IsUserAuthenticated())
            {
                return;
            }

            await DataHandler.Load(CosmosEntityType.Team);

            if (TeamData == null)
            {
                // A missing id opens a blank team, which is new until saved.
                if (string.IsNullOrEmpty(TeamId))
                {
                    TeamData = new TeamData();
                    _newTeam = true;
                }
                else
                {
                    // If the lookup returns null, TeamData stays null and the page shows only its
                    // bars.
                    TeamData team = await DataHandler.GetTeamById(TeamId);
                    if (team != null)
                    {
                        // The snapshot comes from the fetched object and the form edits the value
                        // returned by DeepCopy. The comparison therefore measures the form's edits
                        // against the team as it was loaded.
                        InitialTeamData = team.ToJson();
                        TeamData = team.DeepCopy();
                    }
                }
            }
        }

        /// <summary>
        /// Serializes the whole team on every call, so undoing an edit turns the save buttons off
        /// again. For example, changing Name from "A" to "B" sets HasEdited to true, and changing
        /// it back to "A" sets it to false again.
        /// </summary>
        private void CheckForChanges()
        {
            HasEdited = InitialTeamData != TeamData.ToJson();
            StateHasChanged();
        }

        /// <summary>
        /// This is async void, so the event callback that invokes it does not await it. It
        /// therefore calls StateHasChanged itself after the await to show IsProcessing and the
        /// outcome.
        /// </summary>
        private async void SaveAndReturn()
        {
            if (TeamData == null)
            {
                return;
            }

            // Fills in an empty Address so the checks below can read its fields when no address
            // was ever set.
            TeamData.Address ??= new Address();

            // If any required field is missing or whitespace, the method returns without a message
            // or a sync, and IsProcessing stays false.
            if (string.IsNullOrWhiteSpace(TeamData.Name)
                || string.IsNullOrWhiteSpace(TeamData.Address.AddressLine1)
                || string.IsNullOrWhiteSpace(TeamData.Address.PostalZipCode)
                || string.IsNullOrWhiteSpace(TeamData.Address.City)
                || string.IsNullOrWhiteSpace(TeamData.Address.Country))
            {
                return;
            }

            IsProcessing = true;
            // Sends the result of DeepCopy rather than TeamData itself, together with the current
            // _newTeam flag. Processing stays on until the response arrives.
            SharedConstants.SyncRequestResponse result = await DataHandler.SyncCosmosEntity(TeamData.DeepCopy(), _newTeam);
            // On failure the page stays open and the error popup shows the result. _newTeam is
            // left unchanged, so a retry sends the same flag.
            if (!result.IsSuccess())
            {
                HttpErrorResult = result;
                HttpErrorHidden = false;
                IsProcessing = false;
                StateHasChanged();
                return;
            }

            // Back runs only after a successful sync.
            _newTeam = false;
            IsProcessing = false;
            StateHasChanged();
            Back();
        }

        /// <summary>
        /// Removes the entry at the row's captured index and recomputes HasEdited.
        /// </summary>
        private void RemoveSupportedUrlAt(int index)
        {
            TeamData?.SupportedLogoUrls.RemoveAt(index);
            CheckForChanges();
        }

        /// <summary>
        /// Appends a blank entry for the user to fill in, then recomputes HasEdited.
        /// </summary>
        private void AddSupportedUrl()
        {
            TeamData?.SupportedLogoUrls.Add(new SupportedLogoUrls());
            CheckForChanges();
        }
    }
}
#pragma warning restore CS1591
