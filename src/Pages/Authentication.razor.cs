/*
 * Serves /authentication/{action} routes by passing the action to RemoteAuthenticatorView and,
 * after a logout, sends the user to the root page.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;

namespace SolbeVan.Client.Pages;

[Route(template: "/authentication/{action}")]
public class Authentication : ComponentBase
{
    [Parameter] public string? Action { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RemoteAuthenticatorView>(0);
        builder.AddAttribute(1, "Action", Action);
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        base.OnInitialized();
        // Only the "logged-out" action redirects; every other action is left to the authenticator
        // view.
        if (Action is "logged-out")
            Navigation.NavigateTo(uri: "/");
    }

    [Inject] private NavigationManager Navigation { get; set; } = default!;
}
