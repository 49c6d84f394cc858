using zaltelin.Payments.Abstractions.Interfaces;

namespace zaltelin.Payments.Adyen.Services;

/// <summary>
/// Fabryka klienta HTTP rejestrowana w kontenerze: klient przypina root CA Adyena i sprawdza CN terminala
/// </summary>
public class DefaultAdyenHttpClientFactory : IAdyenHttpClientFactory
{
    /// <summary>
    /// Adds no behaviour of its own; every call passes straight to the static
    /// AdyenHttpClientFactory.Create.
    /// </summary>
    public HttpClient Create(global::Adyen.Config config, global::Adyen.Model.Environment environment, ILogger logger)
        => AdyenHttpClientFactory.Create(config, environment, logger);
}
