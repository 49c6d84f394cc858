namespace Lorvomex.Detal.Server.Shared.Utilty;

/// <summary>Zaokrąglenia kwot i ilości.</summary>
public static class Calculator
{
    public static decimal RoundValue(decimal value) => Math.Round(value, 2, MidpointRounding.AwayFromZero);

    public static decimal RoundQuantity(decimal value) => Math.Round(value, 4, MidpointRounding.AwayFromZero);
}
