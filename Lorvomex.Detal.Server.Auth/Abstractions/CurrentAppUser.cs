/*
 * Builds an immutable snapshot of the signed-in user from claims, taken either from a
 * ClaimsPrincipal or from a flat list of claim type/value pairs. Both factories read the same
 * claim types with the same fallbacks, so a change to one should be mirrored in the other.
 */
using System.Security.Claims;

namespace Lorvomex.Detal.Server.Auth.Abstractions;

public record CurrentAppUser(
    int Id,
    string UserName,
    string FirstName,
    string LastName,
    Guid Guid,
    Guid Sid,
    IReadOnlyList<Guid> Permissions)
{
    internal static CurrentAppUser? Create(ClaimsPrincipal? principal)
    {
        if(principal is null)
            return null;

        string? userName = principal.FindFirstValue(ClaimTypes.Name);
        string? firstName = principal.FindFirstValue(ClaimTypes.GivenName);
        string? lastName = principal.FindFirstValue(ClaimTypes.Surname);
        // A missing or non-numeric name identifier, such as "abc", fails TryParse and gives Id 0.
        int id = int.TryParse(principal.FindFirstValue(ClaimTypes.NameIdentifier), out int parsedId) ? parsedId : 0;
        
        Guid userGuid = Guid.TryParse(principal.FindFirstValue("uid"), out Guid guid) ? guid : Guid.Empty;
        Guid userSid = Guid.TryParse(principal.FindFirstValue(ClaimTypes.Sid), out Guid sid) ? sid : Guid.Empty;
        // Each "prm" claim becomes one Guid in claim order, and duplicates are kept. A value that
        // is not a Guid throws FormatException instead of being skipped.
        var prms = principal.Claims.Where(x => x.Type == "prm").Select(x => new Guid(x.Value)).ToList();

        return new(id, userName!,firstName!, lastName!, userGuid, userSid, prms);
    }

    internal static CurrentAppUser? Create(IReadOnlyList<KeyValuePair<string, string>> claims)
    {
        if(claims is null || !claims.Any())
            return null;

        string? userName = claims.FirstOrDefault(x => x.Key == ClaimTypes.Name).Value;
        string? firstName = claims.FirstOrDefault(x => x.Key == ClaimTypes.GivenName).Value;
        string? lastName = claims.FirstOrDefault(x => x.Key == ClaimTypes.Surname).Value;
        // When the key is absent, FirstOrDefault returns a default pair whose Value is null, so
        // TryParse fails and Id falls back to 0.
        int id = int.TryParse(claims.FirstOrDefault(x => x.Key == ClaimTypes.NameIdentifier).Value, out int parsedId) ? parsedId : 0;
        
        Guid userGuid = Guid.TryParse(claims.FirstOrDefault(x => x.Key == "uid").Value, out Guid guid) ? guid : Guid.Empty;
        Guid userSid = Guid.TryParse(claims.FirstOrDefault(x => x.Key == ClaimTypes.Sid).Value, out Guid sid) ? sid : Guid.Empty;
        var prms = claims.Where(x => x.Key == "prm").Select(x => new Guid(x.Value)).ToList();
        
        return new(id, userName!,firstName!, lastName!, userGuid, userSid, prms);
    }
}
