namespace Lorvomex.Detal.Server.Auth;

/// <summary>
/// Sekcja ustawień "Cookies"
/// </summary>
public class Cookies
{
    /// <summary>
    /// Bound from configuration. A missing key leaves this at zero hours.
    /// </summary>
    public int CookieExpireInHours { get; set; }
}
