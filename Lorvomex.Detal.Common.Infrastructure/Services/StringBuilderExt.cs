/*
 * Replaces each Polish diacritic in a StringBuilder in place with a plain letter and returns the
 * same builder for chaining.
 */
using System.Text;

namespace Lorvomex.Detal.Common.Infrastructure.Services;

public static class StringBuilderExt
{
    private const string PolishChars = "ąćęłńóśźżĄĆĘŁŃÓŚŹŻ";
    /// <summary>
    /// Paired with PolishChars by index, so both strings must stay the same length and order.
    /// </summary>
    private const string AsciiChars = "acelnoszzACELNOSZZ";

    // Drukarka etykiet (ZPL) dostaje tekst bez polskich znaków.
    public static StringBuilder ReplacePolishChars(this StringBuilder sb)
    {
        for (var i = 0; i < PolishChars.Length; i++)
            sb.Replace(PolishChars[i], AsciiChars[i]);
        return sb;
    }
}
