using Culture_Models.Models;
using SolbeVan.Client.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

#pragma warning disable CA2007

namespace SolbeVan.Client.Shared;

/// <summary>
/// Shows one address either as six text inputs or as captioned read-only text, depending on
/// Editable. Edits are written straight into the Address instance the parent passed in, not into a
/// copy held here.
/// </summary>
public class AddressDiv : ComponentBase
{
    [Parameter]
    public Address? Address { get; set; }

    [Parameter]
    public bool Editable { get; set; }

    /// <summary>
    /// Each field wrapper reads an empty string while Address is null, so inputs and spans never
    /// receive null. The first write creates a new Address, so typing into a form that started with
    /// no address leaves Address holding an instance made here.
    /// </summary>
    string AddressLine1
    {
        get => Address?.AddressLine1 ?? "";
        set
        {
            Address ??= new Address();
            Address.AddressLine1 = value;
        }
    }

    string AddressLine2
    {
        get => Address?.AddressLine2 ?? "";
        set
        {
            Address ??= new Address();
            Address.AddressLine2 = value;
        }
    }

    string City
    {
        get => Address?.City ?? "";
        set
        {
            Address ??= new Address();
            Address.City = value;
        }
    }

    string ProvinceState
    {
        get => Address?.ProvinceState ?? "";
        set
        {
            Address ??= new Address();
            Address.ProvinceState = value;
        }
    }

    string Country
    {
        get => Address?.Country ?? "";
        set
        {
            Address ??= new Address();
            Address.Country = value;
        }
    }

    string PostalZipCode
    {
        get => Address?.PostalZipCode ?? "";
        set
        {
            Address ??= new Address();
            Address.PostalZipCode = value;
        }
    }

    [Parameter]
    public Action<Address?>? AddressUpdated { get; set; }

    /// <summary>
    /// Called on every blur, whether or not the text changed. The DOM fires change before blur when
    /// focus leaves a text input, so the edited value is already stored by the time this runs.
    /// </summary>
    void CheckForChanges()
    {
        // Address can only still be null if no field has been written to. In that case the parent
        // is not told about an empty address.
        if (Address == null)
            return;

        // The parent receives the same instance the inputs edit, so the parent holding on to it
        // sees later edits too.
        AddressUpdated?.Invoke(Address);
    }

    protected override void
        BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder
            __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class",
            "verticalGroup wrap grow smallGap mediumPadding");

        __builder.OpenElement(2, "h4");
        __builder.AddAttribute(3, "class", "fullWidth");
        __builder.AddContent(4, GeneralLocalization.Address);
        __builder.CloseElement();

        // The two branches use separate sequence number ranges (5–51 and 52–110). This lets the
        // renderer tell the input layout from the read-only layout when Editable flips. Keep the
        // numbers unique and constant when adding fields.
        if (Editable)
        {
            __builder.OpenElement(5, "div");
            __builder.AddAttribute(6, "class", "verticalGroup fullWidth smallGap");

            __builder.OpenElement(7, "input");
            __builder.AddAttribute(8, "class", "lineInput");
            __builder.AddAttribute(9, "placeholder", GeneralLocalization.AddressLine1);
            // Every input carries the same blur handler. The parent therefore hears once per field
            // visit, not once per keystroke.
            __builder.AddAttribute(10, "onblur", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.FocusEventArgs>(this, CheckForChanges));
            __builder.AddAttribute(11, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(AddressLine1));
            // The setter runs on the change event, which fires when the field is committed, not on
            // each key. The third argument is the current value the binder starts from.
            __builder.AddAttribute(12, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => AddressLine1 = __value, AddressLine1));
            // Marks "value" as driven by the onchange handler. Without it, a re-render could reset
            // the text the user is typing.
            __builder.SetUpdatesAttributeName("value");
            __builder.CloseElement();

            __builder.AddMarkupContent(13, "\n            ");
            __builder.OpenElement(14, "input");
            __builder.AddAttribute(15, "class", "lineInput");
            __builder.AddAttribute(16, "placeholder", GeneralLocalization.AddressLine2);
            __builder.AddAttribute(17, "onblur", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.FocusEventArgs>(this, CheckForChanges));
            __builder.AddAttribute(18, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(AddressLine2));
            __builder.AddAttribute(19, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => AddressLine2 = __value, AddressLine2));
            __builder.SetUpdatesAttributeName("value");
            __builder.CloseElement();
            __builder.CloseElement();

            __builder.AddMarkupContent(20, "\n        ");
            __builder.OpenElement(21, "div");
            __builder.AddAttribute(22, "class", "horizontalGroup wrap grow smallGap");

            __builder.OpenElement(23, "input");
            __builder.AddAttribute(24, "class", "lineInput");
            __builder.AddAttribute(25, "placeholder", GeneralLocalization.City);
            __builder.AddAttribute(26, "onblur", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.FocusEventArgs>(this, CheckForChanges));
            __builder.AddAttribute(27, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(City));
            __builder.AddAttribute(28, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => City = __value, City));
            __builder.SetUpdatesAttributeName("value");
            __builder.CloseElement();

            __builder.AddMarkupContent(29, "\n            ");
            __builder.OpenElement(30, "input");
            __builder.AddAttribute(31, "class", "lineInput");
            __builder.AddAttribute(32, "placeholder", GeneralLocalization.ProvinceState);
            __builder.AddAttribute(33, "onblur", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.FocusEventArgs>(this, CheckForChanges));
            __builder.AddAttribute(34, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(ProvinceState));
            __builder.AddAttribute(35, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => ProvinceState = __value, ProvinceState));
            __builder.SetUpdatesAttributeName("value");
            __builder.CloseElement();
            __builder.CloseElement();

            __builder.AddMarkupContent(36, "\n        ");
            __builder.OpenElement(37, "div");
            __builder.AddAttribute(38, "class", "horizontalGroup wrap grow smallGap");

            __builder.OpenElement(39, "input");
            __builder.AddAttribute(40, "class", "lineInput");
            __builder.AddAttribute(41, "placeholder", GeneralLocalization.Country);
            __builder.AddAttribute(42, "onblur", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.FocusEventArgs>(this, CheckForChanges));
            __builder.AddAttribute(43, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(Country));
            __builder.AddAttribute(44, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => Country = __value, Country));
            __builder.SetUpdatesAttributeName("value");
            __builder.CloseElement();

            __builder.AddMarkupContent(45, "\n            ");
            __builder.OpenElement(46, "input");
            __builder.AddAttribute(47, "class", "lineInput");
            __builder.AddAttribute(48, "placeholder", GeneralLocalization.PostalZipCode);
            __builder.AddAttribute(49, "onblur", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.FocusEventArgs>(this, CheckForChanges));
            __builder.AddAttribute(50, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(PostalZipCode));
            __builder.AddAttribute(51, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => PostalZipCode = __value, PostalZipCode));
            __builder.SetUpdatesAttributeName("value");
            __builder.CloseElement();
            __builder.CloseElement();
        }
        else
        {
            // In read-only mode an unset field shows only its caption over an empty span, because
            // the wrappers turn null into an empty string.
            __builder.OpenElement(52, "div");
            __builder.AddAttribute(53, "class", "verticalGroup fullWidth smallGap");

            __builder.OpenElement(54, "div");
            __builder.AddAttribute(55, "class", "verticalGroup");
            __builder.OpenElement(56, "span");
            __builder.AddAttribute(57, "class", "caption2");
            __builder.AddContent(58, GeneralLocalization.AddressLine1);
            __builder.CloseElement();
            __builder.AddMarkupContent(59, "\n                ");
            __builder.OpenElement(60, "span");
            __builder.AddContent(61, AddressLine1);
            __builder.CloseElement();
            __builder.CloseElement();

            __builder.AddMarkupContent(62, "\n            ");
            __builder.OpenElement(63, "div");
            __builder.AddAttribute(64, "class", "verticalGroup");
            __builder.OpenElement(65, "span");
            __builder.AddAttribute(66, "class", "caption2");
            __builder.AddContent(67, GeneralLocalization.AddressLine2);
            __builder.CloseElement();
            __builder.AddMarkupContent(68, "\n                ");
            __builder.OpenElement(69, "span");
            __builder.AddContent(70, AddressLine2);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();

            __builder.AddMarkupContent(71, "\n        ");
            __builder.OpenElement(72, "div");
            __builder.AddAttribute(73, "class", "horizontalGroup wrap grow smallGap fullWidth");

            __builder.OpenElement(74, "div");
            __builder.AddAttribute(75, "class", "verticalGroup grow ratio25");
            __builder.OpenElement(76, "span");
            __builder.AddAttribute(77, "class", "caption2");
            __builder.AddContent(78, GeneralLocalization.City);
            __builder.CloseElement();
            __builder.AddMarkupContent(79, "\n                ");
            __builder.OpenElement(80, "span");
            __builder.AddContent(81, City);
            __builder.CloseElement();
            __builder.CloseElement();

            __builder.AddMarkupContent(82, "\n            ");
            __builder.OpenElement(83, "div");
            __builder.AddAttribute(84, "class", "verticalGroup grow ratio25");
            __builder.OpenElement(85, "span");
            __builder.AddAttribute(86, "class", "caption2");
            __builder.AddContent(87, GeneralLocalization.ProvinceState);
            __builder.CloseElement();
            __builder.AddMarkupContent(88, "\n                ");
            __builder.OpenElement(89, "span");
            __builder.AddContent(90, ProvinceState);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();

            __builder.AddMarkupContent(91, "\n        ");
            __builder.OpenElement(92, "div");
            __builder.AddAttribute(93, "class", "horizontalGroup wrap grow smallGap fullWidth");

            __builder.OpenElement(94, "div");
            __builder.AddAttribute(95, "class", "verticalGroup grow ratio25");
            __builder.OpenElement(96, "span");
            __builder.AddAttribute(97, "class", "caption2");
            __builder.AddContent(98, GeneralLocalization.Country);
            __builder.CloseElement();
            __builder.AddMarkupContent(99, "\n                ");
            __builder.OpenElement(100, "span");
            __builder.AddContent(101, Country);
            __builder.CloseElement();
            __builder.CloseElement();

            __builder.AddMarkupContent(102, "\n            ");
            __builder.OpenElement(103, "div");
            __builder.AddAttribute(104, "class", "verticalGroup grow ratio25");
            __builder.OpenElement(105, "span");
            __builder.AddAttribute(106, "class", "caption2");
            __builder.AddContent(107, GeneralLocalization.PostalZipCode);
            __builder.CloseElement();
            __builder.AddMarkupContent(108, "\n                ");
            __builder.OpenElement(109, "span");
            __builder.AddContent(110, PostalZipCode);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }

        __builder.CloseElement();
    }
}
