// STAND-IN for the Adyen .NET library (Adyen on nuget.org is not served here). Only the types and members that
// zaltelin.Payments.Adyen and the client (Lorvomex.Detal.Common.Infrastructure) call. Plain: TerminalApiLocalService sends the serialised
// nexo request UNENCRYPTED over the HttpClient it is given to Config.LocalTerminalApiEndpoint and reads the reply.
// A real terminal expects an encrypted (SaleToPOIRequest.NexoBlob) message, so this does not talk to real hardware.
using System.Net;

namespace Adyen
{
    public class Config
    {
        public Model.Environment Environment { get; set; }
        public string LocalTerminalApiEndpoint { get; set; }
        /// <summary>Milliseconds.</summary>
        public int Timeout { get; set; }
        public IWebProxy Proxy { get; set; }
        public bool HasApiKey { get; set; }
        public bool HasPassword { get; set; }
    }

    public class Client
    {
        public Client(Config config, HttpClient httpClient)
        {
            Config = config;
            HttpClient = httpClient;
        }

        public Config Config { get; }
        public HttpClient HttpClient { get; }
    }
}

namespace Adyen.Model
{
    public enum Environment { Test, Live }
}
