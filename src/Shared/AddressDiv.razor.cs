/*
 * Renders an address either as six text inputs or as six captioned read-only values, chosen by
 * Editable. Six private string properties sit between the markup and the Address parameter.
 * Reading one gives an empty string when Address is null, and writing one first creates an
 * Address, so typing into an empty form builds a new object. Each input's change event writes its
 * property, and the blur that follows runs CheckForChanges, which passes the current Address to
 * the AddressUpdated action. Edits are written into the object held in Address, so a parent that
 * passed a non-null instance sees them on that same object.
 */
using Culture_Models.Models;
using SolbeVan.Client.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

#pragma warning disable CA2007

namespace SolbeVan.Client.Shared;

public class AddressDiv : ComponentBase
{
    /// <summary>
    /// May be null. The read-only view then shows empty values, and the editable view starts blank
    /// until a setter creates an instance.
    /// </summary>
    [Parameter]
    public Address? Address { get; set; }

    /// <summary>
    /// When true, BuildRenderTree emits inputs bound to the private properties; when false, it
    /// emits plain spans.
    /// </summary>
    [Parameter]
    public bool Editable { get; set; }

    /// <summary>
    /// Bridges the first address line to Address. The getter turns a null Address or a null field
    /// into "" so bindings and spans never get null. The setter creates an Address on first write:
    /// typing "12 Main" into an empty form leaves Address as a new object whose AddressLine1 is "12
    /// Main" and whose other fields hold whatever a new Address starts with.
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

    /// <summary>
    /// Same pattern as AddressLine1, for the second address line.
    /// </summary>
    string AddressLine2
    {
        get => Address?.AddressLine2 ?? "";
        set
        {
            Address ??= new Address();
            Address.AddressLine2 = value;
        }
    }

    /// <summary>
    /// Same pattern as AddressLine1, for the city.
    /// </summary>
    string City
    {
        get => Address?.City ?? "";
        set
        {
            Address ??= new Address();
            Address.City = value;
        }
    }

    /// <summary>
    /// Same pattern as AddressLine1, for the province or state.
    /// </summary>
    string ProvinceState
    {
        get => Address?.ProvinceState ?? "";
        set
        {
            Address ??= new Address();
            Address.ProvinceState = value;
        }
    }

    /// <summary>
    /// Same pattern as AddressLine1, for the country.
    /// </summary>
    string Country
    {
        get => Address?.Country ?? "";
        set
        {
            Address ??= new Address();
            Address.Country = value;
        }
    }

    /// <summary>
    /// Same pattern as AddressLine1, for the postal or zip code.
    /// </summary>
    string PostalZipCode
    {
        get => Address?.PostalZipCode ?? "";
        set
        {
            Address ??= new Address();
            Address.PostalZipCode = value;
        }
    }

    /// <summary>
    /// A plain Action rather than an EventCallback, so invoking it does not by itself make the
    /// parent re-render.
    /// </summary>
    [Parameter]
    public Action<Address?>? AddressUpdated { get; set; }

    /// <summary>
    /// Runs on every blur of any input, whether or not the value changed, so the parent can be
    /// called several times with the same data. If the user leaves a field of an empty form without
    /// typing, no change event fires, Address stays null, and nothing is reported.
    /// </summary>
    void CheckForChanges()
    {
        if (Address == null)
            return;

        AddressUpdated?.Invoke(Address);
    }

    /// <summary>
    /// Hand-written render tree. Each sequence number is a fixed literal tied to one position, so
    /// the diff can match frames between renders. New elements need their own unique, increasing
    /// numbers.
    /// </summary>
    protected override void
        BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder
            builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class",
            "verticalGroup wrap grow smallGap mediumPadding");

        builder.OpenElement(2, "h4");
        builder.AddAttribute(3, "class", "fullWidth");
        builder.AddContent(4, GeneralLocalization.Address);
        builder.CloseElement();

        // The two branches use separate sequence ranges, 5–51 and 52–110. Switching Editable
        // therefore makes the diff replace the whole body rather than patch it.
        if (Editable)
        {
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "verticalGroup fullWidth smallGap");

            builder.OpenElement(7, "input");
            builder.AddAttribute(8, "class", "lineInput");
            builder.AddAttribute(9, "placeholder", GeneralLocalization.AddressLine1);
            // Blur is attached before the change binder, but browsers fire change before blur when
            // a field loses focus, so CheckForChanges already sees the new text.
            builder.AddAttribute(10, "onblur", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.FocusEventArgs>(this, CheckForChanges));
            builder.AddAttribute(11, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(AddressLine1));
            // The binder writes through the AddressLine1 setter, which may create the Address.
            // SetUpdatesAttributeName tells the renderer that this handler updates "value", so the
            // DOM value stays in step with the property.
            builder.AddAttribute(12, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, value => AddressLine1 = value, AddressLine1));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();

            builder.AddMarkupContent(13, "\n            ");
            builder.OpenElement(14, "input");
            builder.AddAttribute(15, "class", "lineInput");
            builder.AddAttribute(16, "placeholder", GeneralLocalization.AddressLine2);
            builder.AddAttribute(17, "onblur", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.FocusEventArgs>(this, CheckForChanges));
            builder.AddAttribute(18, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(AddressLine2));
            builder.AddAttribute(19, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, value => AddressLine2 = value, AddressLine2));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            // Closes the wrapper for the two address lines. City with province, and country with
            // postal code, then follow as pairs in horizontal groups.
            builder.CloseElement();

            builder.AddMarkupContent(20, "\n        ");
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "horizontalGroup wrap grow smallGap");

            builder.OpenElement(23, "input");
            builder.AddAttribute(24, "class", "lineInput");
            builder.AddAttribute(25, "placeholder", GeneralLocalization.City);
            builder.AddAttribute(26, "onblur", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.FocusEventArgs>(this, CheckForChanges));
            builder.AddAttribute(27, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(City));
            builder.AddAttribute(28, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, value => City = value, City));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();

            builder.AddMarkupContent(29, "\n            ");
            builder.OpenElement(30, "input");
            builder.AddAttribute(31, "class", "lineInput");
            builder.AddAttribute(32, "placeholder", GeneralLocalization.ProvinceState);
            builder.AddAttribute(33, "onblur", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.FocusEventArgs>(this, CheckForChanges));
            builder.AddAttribute(34, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(ProvinceState));
            builder.AddAttribute(35, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, value => ProvinceState = value, ProvinceState));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(36, "\n        ");
            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "class", "horizontalGroup wrap grow smallGap");

            builder.OpenElement(39, "input");
            builder.AddAttribute(40, "class", "lineInput");
            builder.AddAttribute(41, "placeholder", GeneralLocalization.Country);
            builder.AddAttribute(42, "onblur", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.FocusEventArgs>(this, CheckForChanges));
            builder.AddAttribute(43, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(Country));
            builder.AddAttribute(44, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, value => Country = value, Country));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();

            builder.AddMarkupContent(45, "\n            ");
            builder.OpenElement(46, "input");
            builder.AddAttribute(47, "class", "lineInput");
            builder.AddAttribute(48, "placeholder", GeneralLocalization.PostalZipCode);
            builder.AddAttribute(49, "onblur", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.FocusEventArgs>(this, CheckForChanges));
            builder.AddAttribute(50, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(PostalZipCode));
            builder.AddAttribute(51, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, value => PostalZipCode = value, PostalZipCode));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            // Read-only view. Each field becomes a caption span holding the localized label plus a
            // span holding the value, which is "" when Address or the field is null.
            builder.OpenElement(52, "div");
            builder.AddAttribute(53, "class", "verticalGroup fullWidth smallGap");

            builder.OpenElement(54, "div");
            builder.AddAttribute(55, "class", "verticalGroup");
            builder.OpenElement(56, "span");
            builder.AddAttribute(57, "class", "caption2");
            builder.AddContent(58, GeneralLocalization.AddressLine1);
            builder.CloseElement();
            builder.AddMarkupContent(59, "\n                ");
            builder.OpenElement(60, "span");
            builder.AddContent(61, AddressLine1);
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(62, "\n            ");
            builder.OpenElement(63, "div");
            builder.AddAttribute(64, "class", "verticalGroup");
            builder.OpenElement(65, "span");
            builder.AddAttribute(66, "class", "caption2");
            builder.AddContent(67, GeneralLocalization.AddressLine2);
            builder.CloseElement();
            builder.AddMarkupContent(68, "\n                ");
            builder.OpenElement(69, "span");
            builder.AddContent(70, AddressLine2);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(71, "\n        ");
            builder.OpenElement(72, "div");
            builder.AddAttribute(73, "class", "horizontalGroup wrap grow smallGap fullWidth");

            builder.OpenElement(74, "div");
            builder.AddAttribute(75, "class", "verticalGroup grow ratio25");
            builder.OpenElement(76, "span");
            builder.AddAttribute(77, "class", "caption2");
            builder.AddContent(78, GeneralLocalization.City);
            builder.CloseElement();
            builder.AddMarkupContent(79, "\n                ");
            builder.OpenElement(80, "span");
            builder.AddContent(81, City);
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(82, "\n            ");
            builder.OpenElement(83, "div");
            builder.AddAttribute(84, "class", "verticalGroup grow ratio25");
            builder.OpenElement(85, "span");
            builder.AddAttribute(86, "class", "caption2");
            builder.AddContent(87, GeneralLocalization.ProvinceState);
            builder.CloseElement();
            builder.AddMarkupContent(88, "\n                ");
            builder.OpenElement(89, "span");
            builder.AddContent(90, ProvinceState);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(91, "\n        ");
            builder.OpenElement(92, "div");
            builder.AddAttribute(93, "class", "horizontalGroup wrap grow smallGap fullWidth");

            builder.OpenElement(94, "div");
            builder.AddAttribute(95, "class", "verticalGroup grow ratio25");
            builder.OpenElement(96, "span");
            builder.AddAttribute(97, "class", "caption2");
            builder.AddContent(98, GeneralLocalization.Country);
            builder.CloseElement();
            builder.AddMarkupContent(99, "\n                ");
            builder.OpenElement(100, "span");
            builder.AddContent(101, Country);
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(102, "\n            ");
            builder.OpenElement(103, "div");
            builder.AddAttribute(104, "class", "verticalGroup grow ratio25");
            builder.OpenElement(105, "span");
            builder.AddAttribute(106, "class", "caption2");
            builder.AddContent(107, GeneralLocalization.PostalZipCode);
            builder.CloseElement();
            builder.AddMarkupContent(108, "\n                ");
            builder.OpenElement(109, "span");
            builder.AddContent(110, PostalZipCode);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        // Closes the outer div opened before the heading. Both branches must leave opens and
        // closes balanced for this to close the right element.
        builder.CloseElement();
    }
}
