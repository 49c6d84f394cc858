/*
 * Custom header names; HTTP matches header names case-insensitively.
 */
namespace Lorvomex.Detal.Server.Shared.WellKnown
{
        public class HttpHeaders
        {
            public const string ApiVersion = "x-api-version";
            public const string ReqId = "x-req-id";
        }
}
