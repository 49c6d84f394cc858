/*
 * Maps SQL Server column types and CLR types to the provider-neutral DbType enum. Any type without
 * a mapping gives null, so callers can detect unsupported types instead of getting an exception.
 * The two conversions are stateless and independent of each other, and the generic FromType
 * overload only forwards typeof(T) to the Type overload.
 */
using System;
using System.Data;

namespace Lorvomex.Detal.DataAccess.Utility;

public static class ConvertToDbType
{
    /// <summary>
    /// Several inputs collapse onto one output, so the mapping cannot be reversed: VarChar,
    /// NVarChar and NText all give String, and DateTime2 gives DateTime. Unlisted values such as
    /// Char or Money fall out of the switch and return null.
    /// </summary>
    public static DbType? FromSqlDbType(SqlDbType sqlDbType)
    {
        switch (sqlDbType)
        {
            case SqlDbType.VarChar:
            case SqlDbType.NVarChar:
                return DbType.String;

            case SqlDbType.Bit:
                return DbType.Boolean;

            case SqlDbType.Int:
                return DbType.Int32;

            case SqlDbType.TinyInt:
                return DbType.Byte;

            case SqlDbType.SmallInt:
                return DbType.Int16;

            case SqlDbType.BigInt:
                return DbType.Int64;

            case SqlDbType.Decimal:
                return DbType.Decimal;

            // SQL Server float is an 8-byte value by default, so it maps to Double rather than
            // Single.
            case SqlDbType.Float:
                return DbType.Double;

            case SqlDbType.DateTime:
                return DbType.DateTime;

            case SqlDbType.DateTime2:
                return DbType.DateTime;

            case SqlDbType.Date:
                return DbType.Date;

            case SqlDbType.UniqueIdentifier:
                return DbType.Guid;

            case SqlDbType.VarBinary:
                return DbType.Binary;

            case SqlDbType.Xml:
                return DbType.Xml;

            case SqlDbType.NText:
                return DbType.String;
        }

        return null;
    }

    public static DbType? FromType<T>()
    {
        return FromType(typeof(T));
    }

    /// <summary>
    /// Types are compared by exact identity, with each value type accepted together with its
    /// nullable form. For example, typeof(int?) returns Int32, while typeof(uint) or any enum
    /// returns null.
    /// </summary>
    public static DbType? FromType(Type type)
    {
        if (type == typeof(string))
        {
            return DbType.String;
        }

        if (type == typeof(bool) || type == typeof(bool?))
        {
            return DbType.Boolean;
        }

        if (type == typeof(int) || type == typeof(int?))
        {
            return DbType.Int32;
        }

        if (type == typeof(short) || type == typeof(short?))
        {
            return DbType.Int16;
        }

        if (type == typeof(byte) || type == typeof(byte?))
        {
            return DbType.Byte;
        }

        if (type == typeof(long) || type == typeof(long?))
        {
            return DbType.Int64;
        }

        if (type == typeof(decimal) || type == typeof(decimal?))
        {
            return DbType.Decimal;
        }

        // Here float maps to Single, whereas ConvertToSqlDbType sends both float and double to
        // SqlDbType.Float.
        if (type == typeof(float) || type == typeof(float?))
        {
            return DbType.Single;
        }

        if (type == typeof(double) || type == typeof(double?))
        {
            return DbType.Double;
        }

        if (type == typeof(DateTime) || type == typeof(DateTime?))
        {
            return DbType.DateTime;
        }

        if (type == typeof(Guid) || type == typeof(Guid?))
        {
            return DbType.Guid;
        }

        // byte[] is the only array type matched, so any other array type returns null.
        if (type == typeof(byte[]))
        {
            return DbType.Binary;
        }

        return null;
    }
}
