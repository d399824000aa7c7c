/*
 * Shows the QuickPlay flag of an Experience as a toggle switch, either editable or read-only. In
 * editable mode the checkbox is bound through Active, which writes the new value straight into the
 * Experience and then calls CheckForChanges so the parent can react. In read-only mode it renders
 * fixed disabled markup, and with a null Activate it renders nothing.
 */
using Culture_Models.Models;
using Microsoft.AspNetCore.Components;

namespace SolbeVan.Client.Shared;

public class QuickplayToggle : ComponentBase
{
    [Parameter]
    public bool Editable { get; set; }
    
    /// <summary>
    /// Reads false when Activate is null, and the setter does nothing in that case; the task from
    /// CheckForChanges is started but not awaited.
    /// </summary>
    private bool Active
    {
        get => Activate?.QuickPlay ?? false;
        set
        {
            if (Activate == null)
                return;
            
            Activate.QuickPlay = value;
            CheckForChanges.InvokeAsync();
        }
    }

    [Parameter]
    public Experience? Activate { get; set; }

    [Parameter] 
    public EventCallback CheckForChanges { get; set; }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        // Early return if Activate is null
        if (Activate == null)
        {
            return;
        }

        // Conditional rendering based on the Editable flag
        if (Editable)
        {
            builder.OpenElement(0, "label");
            builder.AddAttribute(1, "class", "switch");
            builder.OpenElement(2, "input");
            builder.AddAttribute(3, "type", "checkbox");
            builder.AddAttribute(4, "checked", BindConverter.FormatValue(Active));
            builder.AddAttribute(5, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, value => Active = value, Active));
            // Tells the renderer that onchange updates checked, so its stored value follows what
            // the browser already shows.
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();

            builder.AddMarkupContent(6, "\n            <span class=\"slider round\"></span>");
            builder.CloseElement();
        }
        else
        {
            // Reads QuickPlay directly; the two branches differ only in the checked attribute.
            if (Activate.QuickPlay)
            {
                builder.AddMarkupContent(7, "<label class=\"switch\"><input type=\"checkbox\" checked disabled>\n                <span class=\"slider round\"></span></label>");
            }
            else
            {
                builder.AddMarkupContent(8, "<label class=\"switch\"><input type=\"checkbox\" disabled>\n                <span class=\"slider round\"></span></label>");
            }
        }
    }
}
