/*
 * Holds principal claims as type/value pairs, the shape CurrentAppUser's list-based factory reads.
 */
namespace Lorvomex.Detal.Server.Auth.Services;

public interface IBlazorPrincipalAccessor
{
    IReadOnlyList<KeyValuePair<string, string>>? PrincipalClaims { get; set; }
}
