// Stand-in for the host's sign-in service: every visitor is the signed-in user "Demo" with the
// role PWRead. A real app plugs in its own AuthenticationStateProvider.
using System.Security.Claims;
using Microsoft.AspNetCore.Components.Authorization;

namespace Solvolia.Example;

public class SignInStandIn : AuthenticationStateProvider
{
	public override Task<AuthenticationState> GetAuthenticationStateAsync()
	{
		ClaimsIdentity identity = new([new Claim(ClaimTypes.Name, "Demo"), new Claim(ClaimTypes.Role, "PWRead")], "StandIn");
		return Task.FromResult(new AuthenticationState(new ClaimsPrincipal(identity)));
	}
}
