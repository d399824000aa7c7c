using System.Net.Http.Json;
using SolbeVan.Client.Handlers;
using SolbeVan.Client.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

#pragma warning disable CA2007

namespace SolbeVan.Client.Shared;

/// <summary>
/// Delete confirmation overlay. The Remove button stays disabled until the typed text equals Name
/// exactly.
/// </summary>
public class DeletePopup : ComponentBase
{
    [Parameter]
    public bool Hidden { get; set; } = true;

    [Parameter]
    public string Name { get; set; } = string.Empty;

    [Parameter]
    public EventCallback CloseCallback { get; set; }

    [Parameter]
    public EventCallback Delete { get; set; }

    [Parameter]
    public bool IsProcessing { get; set; } = false;

    string InputName { get; set; } = string.Empty;

    /// <summary>
    /// Runs on blur. Because change fires before blur, InputName already holds the typed text, so
    /// the button only enables once the user leaves the field.
    /// </summary>
    void CheckName()
    {
        // Ordinal, case-sensitive comparison. With Name "Main Office", typing "main office" keeps
        // the button disabled.
        IsEnabled = InputName == Name;

        StateHasChanged();
    }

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
            __builder)
    {
        // Hidden defaults to true, so nothing is rendered until the parent explicitly shows the
        // popup.
        if (!Hidden)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "overlay");

            __builder.OpenElement(2, "div");
            __builder.AddAttribute(3, "class", "cardPopup mediumPadding verticalGroup smallGap");

            __builder.OpenElement(4, "h5");
            // Name fills the {0} slot of the localized format strings.
            __builder.AddContent(5, string.Format(GeneralLocalization.AreYouSureDelete, Name));
            __builder.CloseElement();

            __builder.AddMarkupContent(6, "\n            ");
            __builder.OpenElement(7, "p");
            __builder.AddContent(8, string.Format(GeneralLocalization.ConfirmDelete, Name));
            __builder.CloseElement();

            __builder.AddMarkupContent(9, "\n            ");
            __builder.OpenElement(10, "input");
            __builder.AddAttribute(11, "onblur", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.FocusEventArgs>(this, CheckName));
            __builder.AddAttribute(12, "class", "lineInput");
            __builder.AddAttribute(13, "type", "text");
            __builder.AddAttribute(14, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(InputName));
            __builder.AddAttribute(15, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => InputName = __value, InputName));
            __builder.SetUpdatesAttributeName("value");
            __builder.CloseElement();

            __builder.AddMarkupContent(16, "\n            ");
            __builder.OpenElement(17, "div");
            __builder.AddAttribute(18, "class", "horizontalGroupSpaceEvenly smallGap");

            __builder.OpenElement(19, "button");
            // Cancel only raises CloseCallback. Hiding the popup is left to the parent, which owns
            // Hidden.
            __builder.AddAttribute(20, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, CloseCallback));
            __builder.AddAttribute(21, "class", "button regular secondary");
            __builder.AddContent(22, GeneralLocalization.Cancel);
            __builder.CloseElement();

            __builder.AddMarkupContent(23, "\n                ");
            __builder.OpenComponent<ProcessingButton>(24);
            // Deletion itself happens in the parent's Delete handler. IsProcessing comes from the
            // parent, so the button's busy state is only as current as the parent makes it.
            __builder.AddAttribute(25, "ButtonClicked", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, Delete)));
            __builder.AddAttribute(26, "ButtonText", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(GeneralLocalization.Remove));
            __builder.AddAttribute(27, "ButtonType", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<SharedConstants.ButtonType>(SharedConstants.ButtonType.Danger));
            __builder.AddAttribute(28, "IsProcessing", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(IsProcessing));
            // IsEnabled is recomputed in CheckName, so it carries the result of the last blur
            // since the popup was shown.
            __builder.AddAttribute(29, "IsEnabled", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(IsEnabled));
            __builder.CloseComponent();

            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }
}
