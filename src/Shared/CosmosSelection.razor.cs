/*
 * Renders a select dropdown over a list of entities, led by an empty-value option that shows
 * PlaceholderDisplay. Each option carries its entity's Id as the value and the text from GetName.
 * On change, the chosen Id is stored and the matching entity, or the default when none matches, is
 * sent to SelectionChanged.
 */
using Culture_Models.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

#pragma warning disable CA2007

namespace SolbeVan.Client.Shared;

public class CosmosSelection<T> : ComponentBase where T : ICosmosEntity
{
    [Parameter]
    public string PlaceholderDisplay { get; set; } = "";

    [Parameter]
    public List<T> Objects { get; set; } = new();

    [Parameter]
    public string SelectedObjectId { get; set; } = "";

    [Parameter]
    public Func<T, string>? GetName { get; set; }

    [Parameter]
    public EventCallback<T?> SelectionChanged { get; set; }

    /// <summary>
    /// Writes the parameter locally so the selected flags follow the choice before the parent
    /// responds. FirstOrDefault takes the first entity with that Id. Picking the placeholder ("")
    /// gives default(T) unless some entity has an empty Id.
    /// </summary>
    void OnSelectionChanged(ChangeEventArgs e)
    {
        SelectedObjectId = e.Value?.ToString() ?? "";
        SelectionChanged.InvokeAsync(Objects.FirstOrDefault(o => o.Id == SelectedObjectId));
    }

    /// <summary>
    /// Feeds the selected attribute; a false value makes Blazor omit the attribute.
    /// </summary>
    bool GetSelection(string currentId)
    {
        return currentId == SelectedObjectId;
    }

    protected override void
        BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder
            builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class",
            "selectFilter dropdownAreaSelection selectArrow");

        builder.OpenElement(2, "select");
        builder.AddAttribute(3, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>
        (this, OnSelectionChanged));

        builder.OpenElement(4, "option");
        builder.AddAttribute(5, "value");
        builder.AddAttribute(6, "selected", GetSelection(""));

        builder.AddContent(7, PlaceholderDisplay);
        builder.CloseElement();

        // Options reuse sequence numbers 8–11 in every pass and have no key, so the diff matches
        // them by position.
        foreach (var entity in Objects)
        {
            builder.OpenElement(8, "option");
            builder.AddAttribute(9, "value", entity.Id);
            builder.AddAttribute(10, "selected", GetSelection(entity.Id));

            // With no GetName the option has no text.
            builder.AddContent(11, GetName?.Invoke(entity));
            builder.CloseElement();
        }

        builder.CloseElement();

        builder.CloseElement();
    }
}
