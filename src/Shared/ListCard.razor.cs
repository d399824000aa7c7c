/*
 * Renders a titled card that lists items of any type, taking each row's text, favorite state and
 * add, remove and favorite actions from delegates the parent passes in. The card never changes
 * Items itself. A click only reports the chosen item, or a bare add request, through the matching
 * callback and then re-renders, so the parent owns the list. Edit icons appear only when Editable
 * is set, and stars only when ShowFavorites is set. With Editable off, stars are shown but cannot
 * be clicked.
 */
using System;
using System.Collections.Generic;
using SolbeVan.Client.Handlers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace SolbeVan.Client.Shared;

public class ListCard<T> : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "cardListBase");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "cardListHeader");
        builder.OpenElement(4, "h3");
        builder.AddContent(5, Header);
        builder.CloseElement();
        if (Editable)
        {
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "link-override ti ti-plus");
            // The plus icon carries no item: AddItem only raises AddItemRequested, so the parent
            // must create the item and update Items.
            builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddItem));
            builder.CloseElement();
        }

        builder.CloseElement();

        builder.AddMarkupContent(9, "\n    <div class=\"line-divider\"></div>\n    ");
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "cardListItems");
        if (Items != null)
        {
            // Each row reuses the same sequence numbers, 12 to 24, which lets the render tree diff
            // match rows from one render to the next.
            for (int i = 0; i < Items.Count; i++)
            {
                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "cardListRow");
                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "class", "cardListItem");
                if (Editable)
                {
                    // A per-row copy is needed because the lambda would otherwise capture the
                    // single loop variable i, and every row's click would then use its final
                    // value, Items.Count.
                    var capturedIndex = i;
                    builder.OpenElement(16, "div");
                    builder.AddAttribute(17, "class", "link-override ti ti-trash-x");
                    builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(() => RemoveItem(capturedIndex))));
                    builder.CloseElement();
                }
                // Without GetItemName the invoke yields null and the row shows no text.
                builder.AddContent(19, GetItemName?.Invoke(Items[i]));
                builder.CloseElement();

                if (ShowFavorites)
                {
                    if (Editable)
                    {
                        var capturedIndex = i;
                        builder.OpenElement(20, "div");
                        builder.AddAttribute(21, "class", "link-override ti " + FavoriteIcon(capturedIndex));
                        builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(() => FavoriteItem(capturedIndex))));
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenElement(23, "div");
                        // This read-only star uses the same icon choice as the editable one but
                        // has no click handler.
                        builder.AddAttribute(24, "class", "ti " + FavoriteIcon(i));
                        builder.CloseElement();
                    }
                }

                builder.CloseElement();
            }
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    [Parameter]
    public string Header { get; set; } = string.Empty;

    [Parameter]
    public bool Editable { get; set; }

    [Parameter]
    public List<T>? Items { get; set; }

    [Parameter]
    public bool ShowFavorites { get; set; } = false;

    [Parameter]
    public Action<T>? RemoveItemRequested { get; set; }

    [Parameter]
    public Action<T>? FavoriteItemRequested { get; set; }

    [Parameter]
    public Action? AddItemRequested { get; set; }

    [Parameter]
    public Func<T, string>? GetItemName { get; set; }

    [Parameter]
    public Func<T, bool>? GetIsFavorited { get; set; }

    [Inject]
    private DataBaseHandler DataHandler { get; set; } = default!;

    private void AddItem()
    {
        AddItemRequested?.Invoke();
        StateHasChanged();
    }

    /// <summary>
    /// index is the row position from the last render, so the item passed on is whatever sits at
    /// that position in Items when the click arrives.
    /// </summary>
    private void RemoveItem(int index)
    {
        if (Items == null)
            return;
        RemoveItemRequested?.Invoke(Items[index]);
        StateHasChanged();
    }

    private void FavoriteItem(int index)
    {
        if (Items == null)
            return;
        FavoriteItemRequested?.Invoke(Items[index]);
        StateHasChanged();
    }

    /// <summary>
    /// Picks the icon class from GetIsFavorited: an item it reports as true gives "ti-star-filled",
    /// while false, a missing delegate or null Items all give "ti-star".
    /// </summary>
    private string FavoriteIcon(int index)
    {
        if (Items == null)
            return "ti-star";
        var isFavorite = GetIsFavorited?.Invoke(Items[index]) ?? false;
        return isFavorite ? "ti-star-filled" : "ti-star";
    }
}
