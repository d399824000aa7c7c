/*
 * Holds two string parameters: an image source that defaults to empty and a width that defaults to
 * "349px".
 */
using Culture_Models.Models;
using SolbeVan.Client.Handlers;
using Microsoft.AspNetCore.Components;

namespace SolbeVan.Client.Shared
{
    public partial class IphoneFrame
    {
        [Parameter]
        public string ImageSource { get; set; } = string.Empty;

        [Parameter]
        public string Width { get; set; } = "349px";
    }
}
