/*
 * Maps CLR types to SQL Server SqlDbType values and returns null when no mapping exists. The
 * generic FromType overload only forwards typeof(T) to the Type overload.
 */
using System;
using System.Data;

namespace Lorvomex.Detal.DataAccess.Utility;

public static class ConvertToSqlDbType
{
    public static SqlDbType? FromType<T>()
    {
        return FromType(typeof(T));
    }

    /// <summary>
    /// Types are matched by exact identity, with each value type accepted alongside its nullable
    /// form. Enums, char and other unlisted types return null.
    /// </summary>
    public static SqlDbType? FromType(Type type)
    {
        // Strings always map to the Unicode NVarChar type, never to VarChar.
        if (type == typeof(string))
        {
            return SqlDbType.NVarChar;
        }

        if (type == typeof(bool) || type == typeof(bool?))
        {
            return SqlDbType.Bit;
        }

        if (type == typeof(int) || type == typeof(int?))
        {
            return SqlDbType.Int;
        }

        if (type == typeof(short) || type == typeof(short?))
        {
            return SqlDbType.SmallInt;
        }

        if (type == typeof(byte) || type == typeof(byte?))
        {
            return SqlDbType.TinyInt;
        }

        if (type == typeof(long) || type == typeof(long?))
        {
            return SqlDbType.BigInt;
        }

        if (type == typeof(decimal) || type == typeof(decimal?))
        {
            return SqlDbType.Decimal;
        }

        // Both float and double map to Float, so the difference between 4-byte and 8-byte values
        // is lost here. ConvertToDbType keeps them apart as Single and Double.
        if (type == typeof(float) || type == typeof(float?))
        {
            return SqlDbType.Float;
        }

        if (type == typeof(double) || type == typeof(double?))
        {
            return SqlDbType.Float;
        }

        // DateTime maps to SqlDbType.DateTime, not DateTime2.
        if (type == typeof(DateTime) || type == typeof(DateTime?))
        {
            return SqlDbType.DateTime;
        }

        if (type == typeof(Guid) || type == typeof(Guid?))
        {
            return SqlDbType.UniqueIdentifier;
        }

        if (type == typeof(byte[]))
        {
            return SqlDbType.VarBinary;
        }

        return null;
    }
}
