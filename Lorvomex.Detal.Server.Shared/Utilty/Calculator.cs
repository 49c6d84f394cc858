using Lorvomex.Detal.Server.Shared.Abstractions;

namespace Lorvomex.Detal.Server.Shared.Utilty;

/// <summary>Zaokrąglenia kwot i ilości.</summary>
public static class Calculator
{
    public static decimal RoundValue(decimal value) => Math.Round(value, 2, MidpointRounding.AwayFromZero);

    public static decimal RoundQuantity(decimal value) => Math.Round(value, 4, MidpointRounding.AwayFromZero);

    public static decimal RoundPrice(decimal price) => RoundValue(price);

    /// <summary>Cena brutto z ceny netto i stawki VAT podanej w procentach.</summary>
    public static decimal GrossPrice(decimal netPrice, decimal vatRate) => RoundPrice(netPrice * (1m + vatRate / 100m));

    /// <summary>Ilość w jednostce ewidencyjnej dla ilości podanej w jednostce użytkownika.</summary>
    public static decimal RecordQuantity(decimal userQuantity, string userUnit, AdditionalUnit recordUnit, AdditionalUnit additional1Unit, AdditionalUnit additional2Unit)
        => RoundQuantity(userQuantity * UnitRatio(userUnit, recordUnit, additional1Unit, additional2Unit));

    /// <summary>Cena za jednostkę użytkownika dla ceny za jednostkę ewidencyjną.</summary>
    public static decimal UserPrice(decimal recordPrice, string userUnit, AdditionalUnit recordUnit, AdditionalUnit additional1Unit, AdditionalUnit additional2Unit)
        => RoundPrice(recordPrice * UnitRatio(userUnit, recordUnit, additional1Unit, additional2Unit));

    private static decimal UnitRatio(string userUnit, params AdditionalUnit[] units)
        => units.FirstOrDefault(x => x.Unit == userUnit && x.Ratio != 0m) is { Unit: not null } unit ? unit.Ratio : decimal.One;
}
