namespace Lorvomex.Detal.Server.Shared.Extensions;

public static class EnumerableExt
{
    /// <summary>Łączy elementy w jeden tekst (domyślnie każdy w nowej linii).</summary>
    public static string JoinToString<T>(this IEnumerable<T>? items, string? separator = null)
        => items is null ? string.Empty : string.Join(separator ?? Environment.NewLine, items);
}
