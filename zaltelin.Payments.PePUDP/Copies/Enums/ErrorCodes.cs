/*
 * Implicit values 0 to 4 follow declaration order; reordering members renumbers them.
 */
namespace zaltelin.Payments.PePUDP.Enums
{
    public enum ErrorCodes
    {
        E0301, 
        E0601,
        E0103,
        E0101,
        E0501
    }
}
