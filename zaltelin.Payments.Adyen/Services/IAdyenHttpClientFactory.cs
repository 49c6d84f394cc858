/*
 * Abstracts creating the HttpClient for Adyen calls from a config, an environment and a logger.
 */
using zaltelin.Payments.Abstractions.Interfaces;

namespace zaltelin.Payments.Adyen.Services;

public interface IAdyenHttpClientFactory
{
    /// <summary>
    /// global:: is needed here because inside zaltelin.Payments.Adyen a bare Adyen would bind to
    /// that namespace.
    /// </summary>
    public HttpClient Create(
        global::Adyen.Config config,
        global::Adyen.Model.Environment environment,
        ILogger logger
    );
}
