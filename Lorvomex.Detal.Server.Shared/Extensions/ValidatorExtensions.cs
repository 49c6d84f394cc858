namespace Lorvomex.Detal.Server.Shared.Extensions;

using System.Data.SqlTypes;
using FluentValidation;
using Lorvomex.Detal.Server.Shared.Utilty;

/// <summary>Reguły walidacji wspólne dla żądań API.</summary>
public static class ValidatorExtensions
{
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
        => rule.Must(NIP.IsValid).WithMessage("Nieprawidłowy NIP");

    public static IRuleBuilderOptions<T, string?> Pesel<T>(this IRuleBuilder<T, string?> rule)
        => rule.Must(PESEL.IsValid).WithMessage("Nieprawidłowy PESEL");
}
