namespace Lorvomex.Detal.Server.Shared.WellKnown;

public static class ConstWords
{
    /// <summary>Rodzaj ceny sprzedaży, gdy nie ustawiono SALE_PRICE (ten sam, który ustawia instalacja).</summary>
    public const LorvomexEnums.SalePriceType SALE_PRICE_EMPLOYEE = LorvomexEnums.SalePriceType.PriceD;
}
