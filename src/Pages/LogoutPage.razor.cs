/*
 * On first initialization, this page sends the user through the WebAssembly authentication logout
 * flow, with the site root as the return address.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;

namespace SolbeVan.Client.Pages
{
    [Route("/authentication/logged-out")]
    public class LogoutPage : ComponentBase
    {
        [Inject] NavigationManager? Navigation { get; set; }
        protected override void OnInitialized()
        {
            Navigation!.NavigateToLogout("/");
        }
    }
}
