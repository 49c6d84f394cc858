namespace Lorvomex.Detal.Client.Auth.Services;

/// <summary>
/// Marker interface for the custom Jwt AuthenticationStateProvider. It allows
/// us to add AuthenticationStateProvider (a base class Microsoft uses) and
/// JwtAuthenticationStateProvider (custom derived class) to the container with
/// the same instance while being able to access the JwtAuthenticationStateProvider methods.
/// </summary>
public interface IJwtAuthStateProvider
{
    /// <summary>
    /// Rebuilds state from the stored access token and notifies subscribers. With none stored, acts
    /// as a logout.
    /// </summary>
    void NotifyUserAuthentication();
    void NotifyUserLogout();
}
