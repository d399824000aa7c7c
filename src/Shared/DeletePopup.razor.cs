/*
 * Confirmation dialog whose Remove button is enabled only after the user types the item's Name
 * exactly. The typed text is bound to InputName and compared on blur by CheckName, and the result,
 * held in IsEnabled, is handed to a ProcessingButton. Cancel and Remove invoke the parent's
 * CloseCallback and Delete. The parent controls visibility through Hidden and the busy state
 * through IsProcessing.
 */
using System.Net.Http.Json;
using SolbeVan.Client.Handlers;
using SolbeVan.Client.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

#pragma warning disable CA2007

namespace SolbeVan.Client.Shared;

public class DeletePopup : ComponentBase
{
    /// <summary>
    /// Defaults to true, so the popup renders nothing until the parent sets it to false.
    /// </summary>
    [Parameter]
    public bool Hidden { get; set; } = true;

    [Parameter]
    public string Name { get; set; } = string.Empty;

    [Parameter]
    public EventCallback CloseCallback { get; set; }

    [Parameter]
    public EventCallback Delete { get; set; }

    /// <summary>
    /// Passed straight through to the ProcessingButton.
    /// </summary>
    [Parameter]
    public bool IsProcessing { get; set; } = false;

    /// <summary>
    /// Text typed into the confirmation box, written by the change binder.
    /// </summary>
    string InputName { get; set; } = string.Empty;

    /// <summary>
    /// Exact, case-sensitive ordinal comparison: with Name "Report", typing "report" leaves the
    /// button disabled. Runs on blur, after the change event has stored the text, and re-renders so
    /// the button picks up the new state.
    /// </summary>
    void CheckName()
    {
        IsEnabled = InputName == Name;

        StateHasChanged();
    }

    /// <summary>
    /// Starts false and is reset in OnParametersSet whenever the popup is hidden.
    /// </summary>
    bool IsEnabled { get; set; } = false;

    /// <summary>
    /// While hidden the popup forgets the typed name, so each time it is shown, for this item or
    /// another, the name has to be typed again.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (Hidden)
        {
            InputName = string.Empty;
            IsEnabled = false;
        }
    }

    [Inject]
    IStringLocalizer<GeneralLocalization> Loc { get; set; } = default!;

    [Inject]
    DataBaseHandler DataHandler { get; set; } = default!;

    [Inject]
    HttpClient Http { get; set; } = default!;

    protected override void
        BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder
            builder)
    {
        // The overlay and card exist only while shown; hiding the popup removes them from the
        // tree.
        if (!Hidden)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "overlay");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "cardPopup mediumPadding verticalGroup smallGap");

            builder.OpenElement(4, "h5");
            // Name is formatted into the localized templates for both the heading and the
            // paragraph.
            builder.AddContent(5, string.Format(GeneralLocalization.AreYouSureDelete, Name));
            builder.CloseElement();

            builder.AddMarkupContent(6, "\n            ");
            builder.OpenElement(7, "p");
            builder.AddContent(8, string.Format(GeneralLocalization.ConfirmDelete, Name));
            builder.CloseElement();

            builder.AddMarkupContent(9, "\n            ");
            builder.OpenElement(10, "input");
            builder.AddAttribute(11, "onblur", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.FocusEventArgs>(this, CheckName));
            builder.AddAttribute(12, "class", "lineInput");
            builder.AddAttribute(13, "type", "text");
            builder.AddAttribute(14, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(InputName));
            builder.AddAttribute(15, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, value => InputName = value, InputName));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();

            builder.AddMarkupContent(16, "\n            ");
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "horizontalGroupSpaceEvenly smallGap");

            builder.OpenElement(19, "button");
            // Cancel does not clear the input itself; the reset happens when the parent sets
            // Hidden back to true.
            builder.AddAttribute(20, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, CloseCallback));
            builder.AddAttribute(21, "class", "button regular secondary");
            builder.AddContent(22, GeneralLocalization.Cancel);
            builder.CloseElement();

            builder.AddMarkupContent(23, "\n                ");
            builder.OpenComponent<ProcessingButton>(24);
            // Delete is wrapped as a click callback for the ProcessingButton, which receives the
            // enabled state through IsEnabled.
            builder.AddAttribute(25, "ButtonClicked", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, Delete));
            builder.AddAttribute(26, "ButtonText", GeneralLocalization.Remove);
            builder.AddAttribute(27, "ButtonType", SharedConstants.ButtonType.Danger);
            builder.AddAttribute(28, "IsProcessing", IsProcessing);
            // IsEnabled is recomputed in CheckName, so it carries the result of the last blur
            // since the popup was shown.
            builder.AddAttribute(29, "IsEnabled", IsEnabled);
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
