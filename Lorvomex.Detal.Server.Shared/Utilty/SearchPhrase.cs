using System.Text.RegularExpressions;

namespace Lorvomex.Detal.Server.Shared.Utilty;

public static class SearchPhrase
{
    /// <summary>Szukana fraza bez odstępów na końcach, z pojedynczymi odstępami między słowami.</summary>
    public static string Create(string? phrase) => Regex.Replace(phrase ?? string.Empty, @"\s+", " ").Trim();
}
