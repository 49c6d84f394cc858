/*
 * Holds a refresh token with the expiry the caller passes in, and records its creation time in UTC
 * when constructed.
 */
namespace Lorvomex.Detal.Server.Auth.Abstractions
{
    public class JwtRefreshToken
    {
        public string Token { get; }

        public DateTime ExpireDateUtc { get; }

        public DateTime GenerateDateUtc { get; }

        public JwtRefreshToken(string token, DateTime expireDate)
        {
            Token = token;
            ExpireDateUtc = expireDate;
            GenerateDateUtc = DateTime.UtcNow;
        }
    }
}
