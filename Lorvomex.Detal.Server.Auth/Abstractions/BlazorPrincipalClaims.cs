/*
 * Holds a user's claims as a read-only list of string key/value pairs.
 */
namespace Lorvomex.Detal.Server.Auth.Abstractions
{
    public class BlazorPrincipalClaims
    {
        public IReadOnlyList<KeyValuePair<string, string>> Claims { get; set; }
    }
}
