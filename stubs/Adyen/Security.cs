// STAND-IN for the Adyen .NET library: security types. No encryption is done (see Client.cs).
using System.Text.RegularExpressions;

namespace Adyen.Security
{
    public class EncryptionCredentialDetails
    {
        public string KeyIdentifier { get; set; }
        public string Password { get; set; }
        public int KeyVersion { get; set; }
        public int AdyenCryptoVersion { get; set; }
    }

    /// <summary>Accepted for the call shape only: the stand-in does not encrypt.</summary>
    public class SaleToPoiMessageSecuredEncryptor { }

    /// <summary>Terminal certificate Common Name check, as in the Adyen library.</summary>
    public static class TerminalCommonNameValidator
    {
        public static bool ValidateCertificate(string certificateSubject, Model.Environment environment)
        {
            var env = environment.ToString().ToLowerInvariant();
            var cn = certificateSubject.Split(',').Select(x => x.Split('=', 2)).Where(x => x.Length == 2 && x[0].Trim() == "CN")
                .Select(x => x[1].Trim()).FirstOrDefault();
            return cn != null && (Regex.IsMatch(cn, $"^[a-zA-Z0-9]{{4,}}-[0-9]{{9}}\\.{env}\\.terminal\\.adyen\\.com$")
                                  || cn == $"legacy-terminal-certificate.{env}.terminal.adyen.com");
        }
    }
}
