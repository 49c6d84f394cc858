/*
 * Result of RetrieveLicenceQuery: user limit, expiry date, demo flag and the same Nip and key pair
 * that UpdateLicenceCommand carries.
 */
namespace Lorvomex.Detal.Server.Application.Features.Auth.Responses
{
    public class RetrieveLicenceQueryResponse
    {
        public int UserLimit { get; }
        /// <summary>
        /// Unlike the token expiries, this name has no Utc suffix, and its DateTimeKind is not
        /// fixed in this type.
        /// </summary>
        public DateTime ExpireDate { get; }
        public bool IsDemo { get; }
        public string Nip { get; }
        public string LicenceKey { get; }

        public RetrieveLicenceQueryResponse(int userLimit, DateTime expireDate, bool isDemo, string nip, string licenceKey)
        {
            UserLimit = userLimit;
            ExpireDate = expireDate;
            IsDemo = isDemo;
            Nip = nip;
            LicenceKey = licenceKey;
        }
    }
}
