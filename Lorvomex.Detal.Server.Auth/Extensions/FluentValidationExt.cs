/*
 * FluentValidation rule-builder extensions for password and card-number strings. Each chains its
 * checks and returns the builder, so callers can keep adding rules.
 */
using FluentValidation;

namespace Lorvomex.Detal.Server.Auth.Extensions
{
    public static class FluentValidationExt
    {
        public static IRuleBuilder<T, string> Password<T>(this IRuleBuilder<T, string> ruleBuilder)
        {
            // The password must not be empty and must be 3 to 128 characters long; each check has
            // its own message.
            return ruleBuilder
                .NotEmpty().WithMessage("Hasło nie może być puste")
                .NotNull().WithMessage("Hasło nie może być puste")
                .MinimumLength(3).WithMessage("Minimalna długość hasła to 3 znaki")
                .MaximumLength(128).WithMessage("Maksymalna długość hasła to 128 znaków");
        }

        public static IRuleBuilder<T, string> CardNumber<T>(this IRuleBuilder<T, string> ruleBuilder)
        {
            // A null or empty card number passes both checks, so the field is optional. Otherwise
            // it must be exactly 13 characters, all digits: "12345" fails on length, and
            // "12345678901a3" fails on digits.
            return ruleBuilder
                .Must(x => string.IsNullOrEmpty(x) || x.Length == 13).WithMessage("Numer karty musi składać się z 13 znaków")
                .Must(x => !string.IsNullOrEmpty(x) ? x.All(x => char.IsDigit(x)) : true).WithMessage("Numer katy musi składać się tylko z cyfr");
        }
    }
}
