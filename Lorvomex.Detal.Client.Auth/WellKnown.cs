/*
 * Token storage keys, plus the standard JWT claim name for the expiration time.
 */
namespace Lorvomex.Detal.Client.Auth
{
    public static class WellKnown
    {
        public const string AccessToken = "accessToken";
        public const string RefreshToken = "refreshToken";
        public const string ExpirationTimeClaimType = "exp";
    }
}
