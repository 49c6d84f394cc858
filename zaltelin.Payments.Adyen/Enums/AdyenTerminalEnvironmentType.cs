/*
 * Names whether a terminal is attended, semi-attended or unattended.
 */
namespace zaltelin.Payments.Adyen.Enums;

public enum AdyenTerminalEnvironmentType
{
    Attended,
    SemiAttended,
    Unattended
}
