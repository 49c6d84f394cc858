/*
 * Short claim type names. aud, exp and iss match registered JWT claim names; the others are
 * custom. All are constants inlined into referencing code.
 */
namespace Lorvomex.Detal.Server.Shared.WellKnown
{
        public class Auth
        {
            public const string PermissionClaimType = "prm";
            public const string UserGuidClaimType = "uid";
            public const string AudienceClaimType = "aud";
            public const string ExpirationTimeClaimType = "exp";
            public const string IssuerClaimType = "iss";
            public const string WorkstationIdentifierClaimType = "wri";
            public const string WorkstationMachineNameClaimType = "wrn";
        }
}
