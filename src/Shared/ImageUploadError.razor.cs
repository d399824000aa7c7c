/*
 * Declares the parameters for showing one image error, with a close callback that receives mouse
 * event details.
 */
using Culture_Models.Models;
using SolbeVan.Client.Handlers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace SolbeVan.Client.Shared
{
    public partial class ImageUploadError
    {
        /// <summary>
        /// Defaults to true when a parent leaves it unset.
        /// </summary>
        [Parameter]
        public bool ErrorHidden { get; set; } = true;

        [Parameter]
        public ImageError ImageError { get; set; } = new();

        [Parameter]
        public EventCallback<MouseEventArgs> CloseCallback { get; set; }
    }
}
