/*
 * A static entry point that returns an X509Certificate2 for an Adyen environment by delegating to
 * AdyenHttpClientFactory.CreateRootCertificate.
 */
using System.Security.Cryptography.X509Certificates;

namespace zaltelin.Payments.Adyen.Services;

public static class AdyenRootCertificateProvider
{
    public static X509Certificate2 Create(global::Adyen.Model.Environment environment)
        => AdyenHttpClientFactory.CreateRootCertificate(environment);
}
