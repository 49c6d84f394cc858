namespace Lorvomex.Detal.Server.Shared
{
    public static partial class WellKnown
    {
        public class HttpHeaders
        {
            public const string ApiVersion = "x-api-version";
            public const string ReqId = "x-req-id";
        }
    }
}
