namespace Lorvomex.Detal.Server.Shared.Extensions;

using System.Data.SqlTypes;
using FluentValidation;

/// <summary>Reguły walidacji wspólne dla żądań API.</summary>
public static class ValidatorExtensions
{
    private static readonly int[] NipWeights = { 6, 5, 7, 2, 3, 4, 5, 6, 7 };
    private static readonly int[] PeselWeights = { 1, 3, 7, 9, 1, 3, 7, 9, 1, 3 };

    public static IRuleBuilderOptions<T, int> Id<T>(this IRuleBuilder<T, int> rule)
        => rule.GreaterThan(0).WithMessage("Nieprawidłowy identyfikator");

    public static IRuleBuilderOptions<T, int?> Id<T>(this IRuleBuilder<T, int?> rule)
        => rule.GreaterThan(0).WithMessage("Nieprawidłowy identyfikator");

    public static IRuleBuilderOptions<T, int> Marker<T>(this IRuleBuilder<T, int> rule)
        => rule.GreaterThan(0).WithMessage("Nieprawidłowy znacznik");

    public static IRuleBuilderOptions<T, int?> Marker<T>(this IRuleBuilder<T, int?> rule)
        => rule.GreaterThan(0).WithMessage("Nieprawidłowy znacznik");

    public static IRuleBuilderOptions<T, DateTime> BetweenSqlDateTime<T>(this IRuleBuilder<T, DateTime> rule)
        => rule.InclusiveBetween(SqlDateTime.MinValue.Value, SqlDateTime.MaxValue.Value).WithMessage("Data spoza zakresu obsługiwanego przez bazę danych");

    public static IRuleBuilderOptions<T, string?> Nip<T>(this IRuleBuilder<T, string?> rule)
        => rule.Must(nip => HasValidChecksum(nip, 10, NipWeights, sum => sum % 11)).WithMessage("Nieprawidłowy NIP");

    public static IRuleBuilderOptions<T, string?> Pesel<T>(this IRuleBuilder<T, string?> rule)
        => rule.Must(pesel => HasValidChecksum(pesel, 11, PeselWeights, sum => (10 - sum % 10) % 10)).WithMessage("Nieprawidłowy PESEL");

    private static bool HasValidChecksum(string? value, int length, int[] weights, Func<int, int> control)
    {
        if (value is null || value.Length != length || !value.All(char.IsAsciiDigit))
        {
            return false;
        }

        int sum = weights.Select((w, i) => w * (value[i] - '0')).Sum();
        return control(sum) == value[length - 1] - '0';
    }
}
