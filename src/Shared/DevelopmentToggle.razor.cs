/*
 * Renders a switch for the IsDevelopment flag of the given object. It is interactive when Editable
 * is true and a disabled static checkbox otherwise; with no object, nothing is rendered. Toggling
 * writes the flag onto the passed object and then invokes CheckForChanges.
 */
using Culture_Models.Interfaces;
using Microsoft.AspNetCore.Components;

namespace SolbeVan.Client.Shared;

public class DevelopmentToggle : ComponentBase
{
    [Parameter]
    public bool Editable { get; set; }

    /// <summary>
    /// The getter reports false when there is no object, and the setter then ignores writes.
    /// Otherwise the setter changes Activate directly and starts the parent's callback without
    /// awaiting it.
    /// </summary>
    bool Active
    {
        get => Activate?.IsDevelopment ?? false;
        set
        {
            if (Activate == null)
                return;

            Activate.IsDevelopment = value;
            CheckForChanges.InvokeAsync();
        }
    }

    [Parameter]
    public IDevelopment? Activate { get; set; }

    [Parameter]
    public EventCallback CheckForChanges { get; set; }

    protected override void
        BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder
            builder)
    {
        if (Activate != null)
        {
            if (Editable)
            {
                builder.OpenElement(0, "label");
                builder.AddAttribute(1, "class", "switch");
                builder.OpenElement(2, "input");
                builder.AddAttribute(3, "type", "checkbox");
                builder.AddAttribute(4,
                    "checked", Microsoft.AspNetCore.Components.BindConverter.FormatValue(Active));
                // The binder converts the checkbox state to bool and writes it through the Active
                // setter. SetUpdatesAttributeName marks "checked" as the attribute this handler
                // updates.
                builder.AddAttribute(5, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, value => Active = value, Active));
                builder.SetUpdatesAttributeName("checked");
                builder.CloseElement();
                builder.AddMarkupContent(6, "\n            <span class=\"slider round\"></span>");
                builder.CloseElement();
            }
            else
            {
                // The read-only view emits fixed markup. Its two variants use separate sequence
                // numbers, 7 and 8, so a flag change swaps the whole markup block.
                if (Activate.IsDevelopment)
                    builder.AddMarkupContent(7, "<label class=\"switch\"><input type=\"checkbox\" checked disabled>\n                <span class=\"slider round\"></span></label>");
                else
                    builder.AddMarkupContent(8, "<label class=\"switch\"><input type=\"checkbox\" disabled>\n                <span class=\"slider round\"></span></label>");
            }
        }
    }
}
