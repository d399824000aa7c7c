/*
 * Shows the X, Y and Z of a Vector3 in a card titled 'Position Offset', as number inputs when
 * Editable and as plain text otherwise. Each input's change handler writes the parsed value into
 * the Vector3 itself. Its blur handler, ValueUpdating, then passes that object to OnModified.
 * Nothing renders while Vector3 is null, and the parent's object is edited in place.
 */
using System.Globalization;
using Culture_Models.Models.Simplified;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace SolbeVan.Client.Shared;

public class SimplifiedVector3Card : ComponentBase
{
    [Parameter]
    public bool Editable { get; set; }

    [Parameter]
    public Vector3? Vector3 { get; set; }
    
    /// <summary>
    /// A plain Action, so calling it triggers no render in the parent by itself.
    /// </summary>
    [Parameter]
    public Action<Vector3>? OnModified { get; set; }


    /// <summary>
    /// Runs on blur of any input and calls no StateHasChanged itself. The card still re-renders,
    /// because the blur callback is created with this component as receiver and ComponentBase
    /// re-renders after handling it. A null Vector3 returns early.
    /// </summary>
    private void ValueUpdating()
    {
        if(Vector3 == null)
        {
            return;
        }
       
        OnModified?.Invoke(Vector3);
    }
    


    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Vector3 != null)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "cardListBase");
            builder.AddMarkupContent(2,
                    "<div class=\"cardListHeader\"><h1>Position Offset</h1></div>\n        <div class=\"line-divider\"></div>\n        ");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "cardListItems");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "cardListItem");
            builder.AddMarkupContent(7, "\n                X\n");
            // Editable chooses between an input and a span for each component; the two branches
            // use different sequence numbers, so a change of mode swaps the elements.
            if (this.Editable)
            {
                builder.OpenElement(8, "input");
                builder.AddAttribute(9, "class", "lineInput");
                builder.AddAttribute(10, "type", "number");
                builder.AddAttribute(11, "placeholder", "X Offset");
                // change is raised before blur when focus leaves an edited field, so OnModified
                // sees the value the binder just stored.
                builder.AddAttribute(12, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, new Action(this.ValueUpdating)));
                // Using the invariant culture for both format and parse keeps a value like 1.25 as
                // '1.25' in the input and back, independent of the user's culture.
                builder.AddAttribute(13, "value", BindConverter.FormatValue(this.Vector3.X, CultureInfo.InvariantCulture));
                builder.AddAttribute(14, "onchange", EventCallback.Factory.CreateBinder(this, value => this.Vector3.X = value, this.Vector3.X, CultureInfo.InvariantCulture));
                // Lets the renderer record the value the user typed, so a later render does not
                // overwrite it with the stale one.
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(15, "span");
                builder.AddContent(16, this.Vector3.X);
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.AddMarkupContent(17, "\n            ");
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "cardListItem");
            builder.AddMarkupContent(20, "\n                Y\n");
            // Y and Z reuse the X layout, each block shifted by 13 sequence numbers, and there is
            // no W component here.
            if (this.Editable)
            {
                builder.OpenElement(21, "input");
                builder.AddAttribute(22, "class", "lineInput");
                builder.AddAttribute(23, "type", "number");
                builder.AddAttribute(24, "placeholder", "Y Offset");
                builder.AddAttribute(25, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, new Action(this.ValueUpdating)));
                builder.AddAttribute(26, "value", BindConverter.FormatValue(this.Vector3.Y, CultureInfo.InvariantCulture));
                builder.AddAttribute(27, "onchange", EventCallback.Factory.CreateBinder(this, value => this.Vector3.Y = value, this.Vector3.Y, CultureInfo.InvariantCulture));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(28, "span");
                builder.AddContent(29, this.Vector3.Y);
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
                builder.AddAttribute(37, "placeholder", "Z Offset");
                builder.AddAttribute(38, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, new Action(this.ValueUpdating)));
                builder.AddAttribute(39, "value", BindConverter.FormatValue(this.Vector3.Z, CultureInfo.InvariantCulture));
                builder.AddAttribute(40, "onchange", EventCallback.Factory.CreateBinder(this, value => this.Vector3.Z = value, this.Vector3.Z, CultureInfo.InvariantCulture));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(41, "span");
                builder.AddContent(42, this.Vector3.Z);
                builder.CloseElement();
            }

            // Closes the Z item, the cardListItems container and the cardListBase root, in reverse
            // order of opening.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
