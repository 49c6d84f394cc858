/*
 * Turns the stored access token into the Blazor authentication state. GetAuthenticationStateAsync
 * builds the state from the token's claims whenever it is asked. The Notify methods push a new
 * state to subscribers after a token is stored or cleared. With no token, the state is the shared
 * anonymous principal.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components.Authorization;
using Lorvomex.Detal.Client.Auth.Providers;

namespace Lorvomex.Detal.Client.Auth.Services;

public class JwtAuthStateProvider : AuthenticationStateProvider, IJwtAuthStateProvider
{
    private readonly AuthenticationState anonymous;
    private readonly ITokenContainer tokenContainer;

    public JwtAuthStateProvider(ITokenContainer tokenContainer)
    {
        // An identity with no authentication type reports IsAuthenticated as false, which marks
        // this state as signed out.
        anonymous = new AuthenticationState(new ClaimsPrincipal(new ClaimsIdentity()));
        this.tokenContainer = tokenContainer;
    }

    public override Task<AuthenticationState> GetAuthenticationStateAsync()
    {
        var accessToken = tokenContainer.Get(WellKnown.AccessToken);

        // A null or empty token counts as signed out.
        if (string.IsNullOrEmpty(accessToken))
        {
            return Task.FromResult(anonymous);
        }

        // The token string is only decoded into claims here. A string that is not in JWT format
        // makes the constructor throw.
        var tokenContent = new JwtSecurityToken(accessToken);
        var claims = tokenContent.Claims;
        // Passing the "Jwt" authentication type makes IsAuthenticated true, unlike the anonymous
        // identity.
        var identity = new ClaimsIdentity(claims, "Jwt");
        var user = new ClaimsPrincipal(identity);

        return Task.FromResult(new AuthenticationState(user));
    }

    public void NotifyUserAuthentication()
    {
        var accessToken = tokenContainer.Get(WellKnown.AccessToken);

        // An empty token after sign-in is reported as a logout instead of an empty authenticated
        // user.
        if (string.IsNullOrEmpty(accessToken))
        {
            NotifyUserLogout();
            return;
        }

        var tokenContent = new JwtSecurityToken(accessToken);
        var claims = tokenContent.Claims;
        var identity = new ClaimsIdentity(claims, "Jwt");
        var user = new ClaimsPrincipal(identity);
        var newState = new AuthenticationState(user);
        NotifyAuthenticationStateChanged(Task.FromResult(newState));
    }

    public void NotifyUserLogout()
    {
        // The same cached anonymous state instance is reused for every logout.
        NotifyAuthenticationStateChanged(Task.FromResult(anonymous));
    }
}
