/*
 * Names data kinds as numbered codes; the values skip 4.
 */
using System;

namespace zaltelin.Payments.PePUDP.Utils
{
    public enum DataType
    {
        String = 0,
        Int = 1,
        Date = 2,
        DateTime = 3,
        Decimal = 5,
        Long = 6,
        StringConvert = 7,
        IntConvert = 8
    }
}
