using static Lorvomex.Detal.Server.Shared.WellKnown.AppEnums;

namespace Lorvomex.Detal.Common.Application.Helpers;

/// <summary>
/// Rozpoznaje kody wewnętrzne GS1 (EAN-13 z prefiksem 2): 2P IIII C VVVVV K, gdzie IIII to kod towaru, VVVVV wartość.
/// Prefiks 29 - wartość to cena w groszach, pozostałe prefiksy 20-28 - waga w gramach.
/// </summary>
public static class EanCode
{
    /// <summary>
    /// Default for anything that is not a valid in-store code with prefix 2. This includes null and
    /// any string whose length is not 13.
    /// </summary>
    public static EANCodeType GetEanCodeType(string? code)
    {
        if (code is not { Length: 13 } || code[0] != '2' || !code.All(char.IsAsciiDigit))
            return EANCodeType.Default;

        // EAN-13 check digit: the first 12 digits are weighted 1,3,1,3… from the left. Example:
        // "2000000000008" sums to 2, and (10−2)%10 = 8 matches.
        var sum = 0;
        for (var i = 0; i < 12; i++)
            sum += (code[i] - '0') * (i % 2 == 0 ? 1 : 3);
        if ((10 - sum % 10) % 10 != code[12] - '0')
            return EANCodeType.Default;

        // Second digit 9 means a price code. Any other second digit (prefixes 20–28) means weight.
        return code[1] == '9' ? EANCodeType.GS1Price : EANCodeType.GS1Weight;
    }
}
