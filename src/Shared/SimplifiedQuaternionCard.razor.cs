/*
 * Shows the X, Y, Z and W components of a Quaternion in a card titled 'Rotation Offset', as number
 * inputs or as plain text depending on Editable. In editable mode each input writes its parsed
 * value straight into the Quaternion object on change. On blur, ValueUpdating hands that same
 * object to OnModified and re-renders the card. Nothing renders while Quaternion is null, and
 * because the component keeps no copy of the values, the parent's object is edited in place.
 */
using System.Globalization;
using Culture_Models.Models.Simplified;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace SolbeVan.Client.Shared;

public class SimplifiedQuaternionCard : ComponentBase
{
    [Parameter]
    public bool Editable { get; set; }

    [Parameter]
    public Quaternion? Quaternion { get; set; }
    
    /// <summary>
    /// A plain Action rather than an EventCallback, so calling it does not by itself re-render the
    /// parent.
    /// </summary>
    [Parameter]
    public Action<Quaternion>? OnModified { get; set; }


    /// <summary>
    /// Called from every input's onblur; the explicit StateHasChanged re-renders the card after the
    /// parent has seen the edited object. A null Quaternion returns before OnModified is called.
    /// </summary>
    private void ValueUpdating()
    {
        if(Quaternion == null)
        {
            return;
        }
       
        OnModified?.Invoke(Quaternion);
        StateHasChanged();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Quaternion != null)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "cardListBase");
            builder.AddMarkupContent(2,
                    "<div class=\"cardListHeader\"><h1>Rotation Offset</h1></div>\n        <div class=\"line-divider\"></div>\n        ");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "cardListItems");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "cardListItem");
            builder.AddMarkupContent(7, "\n                X\n");
            // The editable and read-only branches use different element kinds and sequence
            // numbers, so switching Editable replaces the element rather than patching it.
            if (this.Editable)
            {
                builder.OpenElement(8, "input");
                builder.AddAttribute(9, "class", "lineInput");
                builder.AddAttribute(10, "type", "number");
                builder.AddAttribute(11, "placeholder", "X Component");
                // A browser raises change before blur when focus leaves an edited input, so by the
                // time ValueUpdating runs the new X is already stored in the Quaternion.
                builder.AddAttribute(12, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, new Action(this.ValueUpdating)));
                // Formatting and parsing both use the invariant culture, which matches the
                // dot-decimal text a number input works with, so 0.5 round-trips as 0.5 whatever
                // the user's culture.
                builder.AddAttribute(13, "value", BindConverter.FormatValue(Quaternion.X, CultureInfo.InvariantCulture));
                builder.AddAttribute(14, "onchange", EventCallback.Factory.CreateBinder(this, value => Quaternion.X = value, Quaternion.X, CultureInfo.InvariantCulture));
                // Marks value as set by onchange, so the renderer's stored value follows the
                // user's typing and the next diff does not put the old value back.
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(15, "span");
                // The read-only text is added without the invariant culture that the inputs use.
                builder.AddContent(16, Quaternion.X);
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.AddMarkupContent(17, "\n            ");
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "cardListItem");
            builder.AddMarkupContent(20, "\n                Y\n");
            // Y, Z and W repeat the X block, with the sequence numbers shifted by 13 for each
            // component.
            if (this.Editable)
            {
                builder.OpenElement(21, "input");
                builder.AddAttribute(22, "class", "lineInput");
                builder.AddAttribute(23, "type", "number");
                builder.AddAttribute(24, "placeholder", "Y Component");
                builder.AddAttribute(25, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, new Action(this.ValueUpdating)));
                builder.AddAttribute(26, "value", BindConverter.FormatValue(this.Quaternion.Y, CultureInfo.InvariantCulture));
                builder.AddAttribute(27, "onchange", EventCallback.Factory.CreateBinder(this, value => Quaternion.Y = value, Quaternion.Y, CultureInfo.InvariantCulture));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(28, "span");
                builder.AddContent(29, Quaternion.Y);
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.AddMarkupContent(30, "\n            ");
            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "cardListItem");
            builder.AddMarkupContent(33, "\n                Z\n");
            if (this.Editable)
            {
                builder.OpenElement(34, "input");
                builder.AddAttribute(35, "class", "lineInput");
                builder.AddAttribute(36, "type", "number");
                builder.AddAttribute(37, "placeholder", "Z Component");
                builder.AddAttribute(38, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, new Action(this.ValueUpdating)));
                builder.AddAttribute(39, "value", BindConverter.FormatValue(this.Quaternion.Z, CultureInfo.InvariantCulture));
                builder.AddAttribute(40, "onchange", EventCallback.Factory.CreateBinder(this, value => Quaternion.Z = value, Quaternion.Z, CultureInfo.InvariantCulture));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(41, "span");
                builder.AddContent(42, Quaternion.Z);
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.AddMarkupContent(43, "\n            ");
            builder.OpenElement(44, "div");
            builder.AddAttribute(45, "class", "cardListItem");
            builder.AddMarkupContent(46, "\n                W\n");
            if (this.Editable)
            {
                builder.OpenElement(47, "input");
                builder.AddAttribute(48, "class", "lineInput");
                builder.AddAttribute(49, "type", "number");
                builder.AddAttribute(50, "placeholder", "W Component");
                builder.AddAttribute(51, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, new Action(this.ValueUpdating)));
                builder.AddAttribute(52, "value", BindConverter.FormatValue(this.Quaternion.W, CultureInfo.InvariantCulture));
                builder.AddAttribute(53, "onchange", EventCallback.Factory.CreateBinder(this, value => this.Quaternion.W = value, this.Quaternion.W, CultureInfo.InvariantCulture));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(54, "span");
                builder.AddContent(55, this.Quaternion.W);
                builder.CloseElement();
            }

            // These three closes end the W item, then the cardListItems container, then the
            // cardListBase root, in reverse order of opening.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
