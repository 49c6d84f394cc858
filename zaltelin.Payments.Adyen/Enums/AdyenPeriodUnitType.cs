/*
 * Names period units, from daily through weekly and monthly to annual.
 */
namespace zaltelin.Payments.Adyen.Enums;

public enum AdyenPeriodUnitType
{
    Daily,
    Weekly,
    Monthly,
    Annual
}
