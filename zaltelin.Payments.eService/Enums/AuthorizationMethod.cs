/*
 * Cardholder verification method, each member backed by a single character code.
 */
namespace zaltelin.Payments.eService.Enums
{
    public enum AuthorizationMethod
    {
        Unknown = '1',
        NoAuthorization = '?',
        PIN = 'A',
        Signature = '@',
        PINAndSignature = 'B',
    }
}
