using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Server.Domain.Warehouse.Utility;

public static class NumerationHelper
{
    /// <summary>
    /// Prosta funkcja pomocnicza w formułowaniu przxedziału numeracji dkumentu.  
    /// </summary>
    /// <param name="numerationType">rodzaj/typ numeracji</param>
    /// <param name="date">data przypiania dokumentu do numeratora</param>
    /// <param name="isBuffer">czy chodzi o serię buffer</param>
    /// <returns>przedział numeracji okresu rozliczeniowego</returns>
    public static short GetCurrentPeriod(LorvomexEnums.DocumentSerieNumeration numerationType, DateTime date,
        bool isBuffer)
    {
        var year = date.Year;

        // Ranges stay disjoint: Day 1..18300, Month 30001..30600 (March 2024 gives 30291), Year
        // 32000..32049. Years fifty apart share a value.
        var numberingPeriod = numerationType switch
        {
            LorvomexEnums.DocumentSerieNumeration.WithoutPeriod => 0,
            LorvomexEnums.DocumentSerieNumeration.Year => 32000 + year % 50, //32000 do 32049 kolejne lata ewidencyjne!
            LorvomexEnums.DocumentSerieNumeration.Month => 30000 + year % 50 * 12 + date.Month,
            LorvomexEnums.DocumentSerieNumeration.Day => year % 50 * 366 + date.DayOfYear,
            _ => throw new ArgumentOutOfRangeException(nameof(numerationType), @"Nieobslugiwany typ numeracji.")
        };

        // The buffer moves the period below zero, e.g. 32024 becomes -744.
        var buffer = isBuffer ? -32768 : 0;

        return (short)(numberingPeriod + buffer);
    }
}
