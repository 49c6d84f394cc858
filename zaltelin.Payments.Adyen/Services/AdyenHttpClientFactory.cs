/*
 * Builds HttpClient instances for talking to payment terminals, checking their TLS certificates
 * against one of two embedded root certificates rather than the machine's trust store. Create sets
 * up a handler whose validation callback runs ValidateTerminalCertificate on every handshake,
 * choosing the live or test root from the environment it was given. Validation checks in a fixed
 * order: that a certificate is present, then the subject's common name, then a freshly built chain
 * anchored only at the expected root, whose final element is compared byte for byte. The two roots
 * are decoded once into static fields that all clients and CreateRootCertificate share.
 */
using Adyen;
using Adyen.Security;
using zaltelin.Payments.Abstractions.Interfaces;
using System.Linq;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace zaltelin.Payments.Adyen.Services;

internal static class AdyenHttpClientFactory
{
    private const string LiveRootCertificate = "MIIGMDCCBBigAwIBAgIJAPauEpXYTVQdMA0GCSqGSIb3DQEBCwUAMIGkMQswCQYDVQQGEwJOTDELMAkGA1UECAwCTkgxEjAQBgNVBAcMCUFtc3RlcmRhbTETMBEGA1UECgwKQWR5ZW4gQi5WLjERMA8GA1UECwwIQWR5ZW4gQ0ExJzAlBgNVBAMMHkFkeWVuIExpdmUgVGVybWluYWwgRmxlZXQgUm9vdDEjMCEGCSqGSIb3DQEJARYUcG9zc3VwcG9ydEBhZHllbi5jb20wHhcNMTgwNDIwMTEyODA4WhcNNDgwNDEyMTEyODA4WjCBpDELMAkGA1UEBhMCTkwxCzAJBgNVBAgMAk5IMRIwEAYDVQQHDAlBbXN0ZXJkYW0xEzARBgNVBAoMCkFkeWVuIEIuVi4xETAPBgNVBAsMCEFkeWVuIENBMScwJQYDVQQDDB5BZHllbiBMaXZlIFRlcm1pbmFsIEZsZWV0IFJvb3QxIzAhBgkqhkiG9w0BCQEWFHBvc3N1cHBvcnRAYWR5ZW4uY29tMIICIjANBgkqhkiG9w0BAQEFAAOCAg8AMIICCgKCAgEAowZfpvEqXUAbKuSGqf1isDRR148t/8d5OWSh+vjJjeB/K2TwHVnVaxy5hizMI8x9vU0hLJ4Ejjicy1FUcfpLvPjdFMHbd4ehT+ctNSM+wUzwce326ENZDNTExVncWrSNqwiPpaPYPR7/mZVWJzcGWSyFqNQAPZuT8VPz/Y9cPMM3JRkvwOCjO1Fj67auvjSEpSARqyIW2X8pRSytdnrPfn75LNVk90t3PmF1YeYQ6twmhp5nGjIAJzG0wtQmgKSiNwgn/4W2yldGoHbp3lHoB/Y+HDAbMyl5SuNQ+h4jkhLCCwF3fvDu3DSZAKd+hQ+5i6/+yPNr06WeOmmmSYuLFekjDA1bWrseIPO6hEfgdTFaFM3BKdW4RH7sKXplT3Hw/ahGScJ0EJjFZ81wI+eLE1i34TDKLu2X+QcdLiVOfvQvxrknjvMLGqtKqEiOgTLffD2IaLoVQU3cMHAPSdtNB1RlTUxrDW9X99RdSZ+QYGeRZzEazG7PYU2pUlawhucWXW/MStR0HCIMISFWJ9O6nYVXPv2Nr1XW+Cws+Cxx2uUKEH13S7skop0sIlrj5CRLnnphrJlt8a6FFFNeAPz1/h+Nx2535mxQlpEAC4kH/Czjvis1hX40vu8BvVgScceK8OrygZXBxeK3hT617MddmHYXKncX2hIEpwiaHRkHYW8CAwEAAaNjMGEwHQYDVR0OBBYEFKN5aZCnvw8pw9G6AhL1ovxy5aPBMB8GA1UdIwQYMBaAFKN5aZCnvw8pw9G6AhL1ovxy5aPBMA8GA1UdEwEB/wQFMAMBAf8wDgYDVR0PAQH/BAQDAgGGMA0GCSqGSIb3DQEBCwUAA4ICAQAI7sVf0h/yE5lrCBCMaRCqZeq+wnPHORv47tGdNVtX8BtFCkbprzDeAWlGQ4Gacs7punmTwU1v3fsTEPagwTbi3yvcH6EFw6r9u+UpIehcuuXuYc5YD8KB+oWGQ/EakDHCkyK6DqRgd9Nz9oEFeludilmsHK6w9DL0Gkh6urtO+MEc9rGjbmA44qLRXGsTHdFthVEUrkcj32yrCavCH4XkKtR5ZmfQNtkSP9RkrcYB0S2LANHyyhlDNQwYOK5AjJc+4b7QS6jHaNJX2hOZ6+tSBVYpYDH3uKllnx1QdWX8izgAT4Mvl+Sh4izQs/BX7QT0ifJhlZm+T+/+oay6RNl8GpgqC6X45Lw1vnpzK5iFjaWkeH1hCTe9WcvF2V1HYAL7CovYwWxUlNUAVCpWBFTZLyvHpqzhV9tl3Kty/p7tynQbQE+OAygKUIsrsUcQ9JSqYJS7S5BWt5Zildk6e0/g7hLY66LTA3tFdKgtR1dCAEIqmSC3+HwE/M64P9JpTl+rIvdh8jh39u1sOdb9uRfO9ZD3JfWIpHOT+XeJuYK0EhOmtk+Vf/KGOkeBXwA+uuZ2Ed3jX2hnlGwivqnKgUzQAs3RRcWG2vP9+HL+nMVJ+G7M8rpJ9i5NG17d/Ll0Mzj5n9Aj3ITP0s1kr6ujMMBROMIQZNY8Ls9xGHDTO/5RXQ==";
    private const string TestRootCertificate = "MIIGMDCCBBigAwIBAgIJAO5R1c+xM70ZMA0GCSqGSIb3DQEBCwUAMIGkMQswCQYDVQQGEwJOTDELMAkGA1UECAwCTkgxEjAQBgNVBAcMCUFtc3RlcmRhbTETMBEGA1UECgwKQWR5ZW4gQi5WLjERMA8GA1UECwwIQWR5ZW4gQ0ExJzAlBgNVBAMMHkFkeWVuIFRlc3QgVGVybWluYWwgRmxlZXQgUm9vdDEjMCEGCSqGSIb3DQEJARYUcG9zc3VwcG9ydEBhZHllbi5jb20wHhcNMTgwNDIwMTEwOTA4WhcNNDgwNDEyMTEwOTA4WjCBpDELMAkGA1UEBhMCTkwxCzAJBgNVBAgMAk5IMRIwEAYDVQQHDAlBbXN0ZXJkYW0xEzARBgNVBAoMCkFkeWVuIEIuVi4xETAPBgNVBAsMCEFkeWVuIENBMScwJQYDVQQDDB5BZHllbiBUZXN0IFRlcm1pbmFsIEZsZWV0IFJvb3QxIzAhBgkqhkiG9w0BCQEWFHBvc3N1cHBvcnRAYWR5ZW4uY29tMIICIjANBgkqhkiG9w0BAQEFAAOCAg8AMIICCgKCAgEAzTmJiMsCwgzEAaG3mdry7UCn0p6sPL9dfuPv+qGTfV+VL9iwmryGjk7n00caJJFf+OTT8wODDvEE8NejqzY9iczmLPkfcTau2WZd7M5oL+FPy+766M5z2Qy0rgnxcgRoS/qrebVTlEO29sSIG4zOrVX+lqJnoAO+TR4gxFK+W6R9kTm45VOodFHysDDY47DN2ZQzIJKbrZ5OE6nm2WS5wcQcw4g1019D3n67EZ7QIwnoK69eWWYo6hOTE4L9O0reyEHPUJ1uUBD/qNmctjyitNefixdBsNfScY6+7QHHTp/kJXabrY5pVuZl2sDkWjeNZ9Wgo0Md8zfgxbMT+W+KrRuaar48rO18hJf6joKdIUu8DhxNZJCskpcokNZmA7dLrm81mICA7EQ/ifJdLMEXcTCmrwUrFQZPnVdUpjAakzLNWzQdsmxNBdJpuTgSqDgMTodG58r2eT4OoqlKwtqbSiEWjpQNnZ7g3JYHjaY1kTGIgX2sMD6HPWS4Kv3TYFB1bsOX1CeQZfsIkNKYlhix3JkzjjOOJK8Vf1S7T0iYMDKPjgrAWy3aDCLClHFyejrw2eZDzHCjNZ6kCgEBtqlG4Xxry99Qt8FQWFE4Fp4XPIzKmz9CAm0IQKLHo2+RbyZO1fd+8SLqA/R4owZ0iTELmlu8XFQ3nhQf5PemOOsktdkCAwEAAaNjMGEwHQYDVR0OBBYEFKaVqmrptZprIk2h8HKF6Dfi3tsMMB8GA1UdIwQYMBaAFKaVqmrptZprIk2h8HKF6Dfi3tsMMA8GA1UdEwEB/wQFMAMBAf8wDgYDVR0PAQH/BAQDAgGGMA0GCSqGSIb3DQEBCwUAA4ICAQBMuaJQvsz5vKXP/mee4Eu0QXKglLIzVD3aTyeBJDpxajk0Nbl4GhXCn/2LvkbFbeNUiNmBm940FYmr7m0MrKVZXheG90RrJLVVABec/nc55XeNT+2X1/RZkJfSeldFuZ1Foew+VHCmIcsrCscxnl07Yts1wriRrEu5tAby7WPMjw/moro+eOlefsyjGqWq2r6OQY8h5IB54sI6i4fUMsXIkPC78lCXDLpGSl49RL/2I7h3uUPBwiyyB43+HJhytNmp9m/6gyNuGwIIOWlHJsTlch1OkpjyPGMF7l2wqNSPwD4p8unjBnakAHmkJc4ywc7n7MpAu2lDvo3W1OSu0dzfZcjQQPhrdncC4ys9EzFvUN6UwiKDefBQhnRX/3skL3iSsrENirFLFy+Fk7Qs5ZUpvDZQXtRaFs3aNB1e2bDCfB+Xr64BoeQNmmzZ5eW4NAgPeeaVHt5JU837E+W3X13YwJOrdJ0fc2ZSAiCDci7Vb7CAUb5jyVHv6zmKy7kP6jAAWZWv6ujxeik6Qukcp1tLnZoF9QZ2JMcsDFLh30wvyz3aCEsdgHguGu5OKLj7TMCqCfBWxxkwBs8DWD6SKAgsHqwie257S3XcMc4n0JFAn129/n6Lr8Jek72qDOp/zAt1eXtut75wZroRr9jr7bw6tkNQliJ+kvjEJGhJUjs0rA==";
    /// <summary>
    /// Decoded in the type initializer on first use of the class, so a malformed constant would
    /// throw there and leave every member of the class unusable.
    /// </summary>
    private static readonly X509Certificate2 LiveRoot = LoadCertificate(LiveRootCertificate);
    private static readonly X509Certificate2 TestRoot = LoadCertificate(TestRootCertificate);

    public static HttpClient Create(Config config, global::Adyen.Model.Environment environment, ILogger? logger)
    {
        // UseProxy is true only when config supplies a proxy; default credentials are used only
        // with a password and no API key, e.g. HasApiKey=false and HasPassword=true gives true,
        // while any API key gives false.
        var handler = new HttpClientHandler
        {
            Proxy = config.Proxy,
            UseProxy = config.Proxy is not null,
            UseDefaultCredentials = !config.HasApiKey && config.HasPassword,
            ServerCertificateCustomValidationCallback = (_, certificate, chain, errors) =>
            {
                // The callback replaces platform validation, and the errors value is only
                // consulted for a missing certificate, so an untrusted-root error from the system
                // store does not by itself reject the terminal.
                var valid = ValidateTerminalCertificate(
                    certificate,
                    chain,
                    errors,
                    environment,
                    out var error);
                // Only rejections are logged, with the reason filled in by the validator; with a
                // null logger a rejection is silent.
                if (!valid)
                    logger?.LogError($"Adyen TLS: odrzucono certyfikat terminala. {error}");
                return valid;
            }
        };
        // config.Timeout is read as milliseconds, so a value of 30000 gives a 30-second request
        // timeout.
        return new HttpClient(handler)
        {
            Timeout = System.TimeSpan.FromMilliseconds(config.Timeout)
        };
    }

    /// <summary>
    /// Returns a new instance built from the stored bytes, so a caller can dispose it without
    /// affecting the shared static root used during validation.
    /// </summary>
    internal static X509Certificate2 CreateRootCertificate(global::Adyen.Model.Environment environment)
        => new(
            (environment == global::Adyen.Model.Environment.Live ? LiveRoot : TestRoot).RawData);

    private static bool ValidateTerminalCertificate(
        X509Certificate2? certificate,
        X509Chain? presentedChain,
        SslPolicyErrors errors,
        global::Adyen.Model.Environment environment,
        out string? validationError)
    {
        // Each check sets the message and returns on its first failure, so later checks never run
        // against a certificate that already failed.
        if (certificate is null
            || errors == SslPolicyErrors.RemoteCertificateNotAvailable)
        {
            validationError = "Terminal nie przedstawił certyfikatu.";
            return false;
        }

        if (!TerminalCommonNameValidator.ValidateCertificate(
            certificate.Subject,
            environment))
        {
            validationError =
                $"Nieprawidłowy Common Name dla środowiska {environment}: {certificate.Subject}.";
            return false;
        }

        // Any environment other than Live selects the test root.
        var expectedRoot = environment == global::Adyen.Model.Environment.Live
            ? LiveRoot
            : TestRoot;
        // A new chain is built instead of relying on presentedChain, and it is disposed when the
        // method returns.
        using var chain = new X509Chain();
        // Revocation is not checked, so building the chain needs no access to revocation
        // endpoints.
        chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
        // Adds a required application policy by this OID, so Build fails for a terminal
        // certificate that does not allow that usage.
        chain.ChainPolicy.ApplicationPolicy.Add(
            new System.Security.Cryptography.Oid("1.3.6.1.5.5.7.3.1"));
        // CustomRootTrust makes only certificates in CustomTrustStore acceptable anchors and
        // ignores the system root store.
        chain.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
        chain.ChainPolicy.CustomTrustStore.Add(expectedRoot);

        // Intermediates sent by the terminal are offered as extra material; the leaf is skipped
        // because it is passed to Build, and the expected root because it already sits in the
        // trust store.
        if (presentedChain is not null)
        {
            foreach (var element in presentedChain.ChainElements)
            {
                if (!element.Certificate.RawData.SequenceEqual(
                        certificate.RawData)
                    && !element.Certificate.RawData.SequenceEqual(
                        expectedRoot.RawData))
                {
                    chain.ChainPolicy.ExtraStore.Add(element.Certificate);
                }
            }
        }

        var built = chain.Build(certificate);
        // Either a false result or an empty chain rejects the terminal, and the status list
        // explains the reason.
        if (!built || chain.ChainElements.Count == 0)
        {
            validationError = "Nie udało się zbudować łańcucha: "
                              + FormatChainStatus(chain);
            return false;
        }

        // The last element is the chain's anchor; comparing its raw bytes with the expected root
        // confirms the chain ended at exactly that certificate.
        var anchor = chain.ChainElements[^1].Certificate;
        var matchesRoot = anchor.RawData.SequenceEqual(expectedRoot.RawData);
        if (!matchesRoot)
        {
            validationError = "Łańcuch nie kończy się oczekiwanym root CA Adyena. "
                              + $"Otrzymano {anchor.Thumbprint}.";
            return false;
        }

        validationError = null;
        return true;
    }

    /// <summary>
    /// Joins each status as "flag: text" with the text trimmed; a null or empty status array yields
    /// a fixed placeholder instead.
    /// </summary>
    private static string FormatChainStatus(X509Chain chain)
        => chain.ChainStatus is null || chain.ChainStatus.Length == 0
            ? "brak szczegółów"
            : string.Join(", ", chain.ChainStatus.Select(status =>
                $"{status.Status}: {status.StatusInformation?.Trim()}"));

    /// <summary>
    /// Throws if the string is not valid base64, and the decoded bytes must form a certificate
    /// X509Certificate2 can read.
    /// </summary>
    private static X509Certificate2 LoadCertificate(string certificate)
        => new(System.Convert.FromBase64String(certificate));
}
