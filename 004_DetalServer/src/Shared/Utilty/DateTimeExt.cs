using System.Data.SqlTypes;

namespace Lorvomex.Detal.Server.Shared.Utilty;

public static class DateTimeExt
{
    /// <summary>Oznacza datę odczytaną z bazy (zapisaną w UTC) jako UTC.</summary>
    public static DateTime AsUniversalTime(this DateTime value) => DateTime.SpecifyKind(value, DateTimeKind.Utc);

    /// <summary>Data nie mniejsza niż najmniejsza data SQL Server.</summary>
    public static DateTime ToMinSqlDateTime(this DateTime value) => value < SqlDateTime.MinValue.Value ? SqlDateTime.MinValue.Value : value;

    /// <summary>Data nie większa niż największa data SQL Server.</summary>
    public static DateTime ToMaxSqlDateTime(this DateTime value) => value > SqlDateTime.MaxValue.Value ? SqlDateTime.MaxValue.Value : value;
}
