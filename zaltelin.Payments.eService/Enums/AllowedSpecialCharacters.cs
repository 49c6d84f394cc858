/*
 * Key sets a prompt accepts; each combined value is the sum of OK 1, CANCEL 2 and BACK 4, and -1
 * means none.
 */
namespace zaltelin.Payments.eService.Enums
{
    public enum AllowedSpecialCharacters
    {
        IsEmpty = -1,
        OKOnly = 1,
        CANCELOnly = 2,
        OKAndCANCEL = 3,
        BACKOnly = 4,
        BACKAndOK = 5,
        BACKAndCANCEL = 6,
        ALL = 7,
    }
}
