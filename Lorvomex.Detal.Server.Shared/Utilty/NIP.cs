namespace Lorvomex.Detal.Server.Shared.Utilty;

/// <summary>Sprawdzenie numeru NIP (10 cyfr, cyfra kontrolna).</summary>
public static class NIP
{
    private static readonly int[] Weights = { 6, 5, 7, 2, 3, 4, 5, 6, 7 };

    public static bool IsValid(string? nip) => HasValidChecksum(nip, 10, Weights, sum => sum % 11);

    internal static bool HasValidChecksum(string? value, int length, int[] weights, Func<int, int> control)
    {
        if (value is null || value.Length != length || !value.All(char.IsAsciiDigit))
        {
            return false;
        }

        int sum = weights.Select((w, i) => w * (value[i] - '0')).Sum();
        return control(sum) == value[length - 1] - '0';
    }
}
