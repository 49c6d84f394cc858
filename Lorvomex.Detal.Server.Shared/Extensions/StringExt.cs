using System.Globalization;
using System.Text;

namespace Lorvomex.Detal.Server.Shared.Extensions;

public static class StringExt
{
    /// <summary>Tekst bez znaków diakrytycznych (ą -> a, ł -> l, ...), np. do wyszukiwania.</summary>
    public static string RemoveDiacritics(this string? text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return text ?? string.Empty;
        }

        var builder = new StringBuilder(text.Length);
        foreach (var c in text.Replace('ł', 'l').Replace('Ł', 'L').Normalize(NormalizationForm.FormD))
        {
            if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
            {
                builder.Append(c);
            }
        }

        return builder.ToString().Normalize(NormalizationForm.FormC);
    }
}
