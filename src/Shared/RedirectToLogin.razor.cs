using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.Extensions.Options;

namespace SolbeVan.Client.Shared;

/// <summary>
/// Renders no markup; it only sends the user to the sign-in route. The current URL goes along as the
/// return address so that sign-in can come back to the same page.
/// </summary>
public class RedirectToLogin : ComponentBase
{
	[Inject]
	private IOptionsSnapshot<RemoteAuthenticationOptions<ApiAuthorizationProviderOptions>> Options { get; set; } = null!;

	[Inject]
	private NavigationManager Navigation { get; set; } = null!;

	protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
	{
	}

	protected override void OnInitialized()
	{
		// Because this navigation runs in OnInitialized, it happens before the first render. The
		// return address is the full absolute Navigation.Uri, passed in the navigation's state (the
		// sign-in view reads it there, not from a returnUrl query).
		Navigation.NavigateToLogin("authentication/login");
	}
}
