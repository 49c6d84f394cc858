namespace Lorvomex.Detal.Server.Shared.Utilty;

public static class Currency
{
    /// <summary>Kod waluty bez odstępów, wielkimi literami; null, gdy waluty nie podano.</summary>
    public static string? Normalize(string? currency) => string.IsNullOrWhiteSpace(currency) ? null : currency.Trim().ToUpperInvariant();
}
