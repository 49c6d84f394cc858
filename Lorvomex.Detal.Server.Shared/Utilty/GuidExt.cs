namespace Lorvomex.Detal.Server.Shared.Utilty;

public static class GuidExt
{
    /// <summary>Krótki (22 znaki) identyfikator oparty na nowym Guid, np. do oznaczania żądań w logach.</summary>
    public static string NewShortGuid()
        => Convert.ToBase64String(Guid.NewGuid().ToByteArray()).TrimEnd('=').Replace('/', '_').Replace('+', '-');
}
