/*
 * How a transaction was authorized, each value a single character code.
 */
namespace zaltelin.Payments.eService.Enums
{
    public enum AuthorizationType
    {
        Unknown = '?',
        Online = '1',
        Offline = '3',
        Referral = '4',
    }
}
