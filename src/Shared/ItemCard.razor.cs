/*
 * A generic card over an item of type T, with a header, an edit flag, an optional name function, a
 * change-request action and an injected database handler.
 */
using System;
using Culture_Models.Models;
using SolbeVan.Client.Handlers;
using Microsoft.AspNetCore.Components;

namespace SolbeVan.Client.Shared
{
    public partial class ItemCard <T>
    {
        [Parameter]
        public bool Editable { get; set; }

        [Parameter]
        public string Header { get; set; } = string.Empty;

        [Parameter]
        public T? Item { get; set; }

        [Inject]
        private DataBaseHandler DataHandler {get;set;}

        [Parameter]
        public Action? ChangeItemRequested {get;set;}

        [Parameter]
        public Func<T, string>? GetItemName {get;set;}

        /// <summary>
        /// ChangeItemRequested is a plain Action rather than an EventCallback, so this component
        /// calls StateHasChanged itself; if the action is null, it only rerenders.
        /// </summary>
        private void Change() {
            ChangeItemRequested?.Invoke();
            StateHasChanged();
        }
    }
}
