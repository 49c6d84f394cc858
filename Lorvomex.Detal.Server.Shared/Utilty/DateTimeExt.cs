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

    /// <summary>Poniedziałek tygodnia, w którym leży data.</summary>
    public static DateTime FirstDayOfWeek(this DateTime date) => date.Date.AddDays(-(((int)date.DayOfWeek + 6) % 7));

    /// <summary>Niedziela tygodnia, w którym leży data.</summary>
    public static DateTime LastDayOfWeek(this DateTime date) => date.FirstDayOfWeek().AddDays(6);

    public static DateTime StartOfDay(this DateTime date) => date.Date;

    public static DateTime EndOfDay(this DateTime date) => date.Date.AddDays(1).AddTicks(-1);
}
