namespace Lorvomex.Detal.Server.Shared.Extensions;

using FluentValidation;

/// <summary>Walidacja FluentValidation dla pól formularzy MudBlazor (MudForm.Validation).</summary>
public static class FluentValidationExt
{
    public static Func<object, string, Task<IEnumerable<string>>> ValidateValue<T>(this IValidator<T> validator) => async (model, propertyName) =>
    {
        var result = await validator.ValidateAsync(ValidationContext<T>.CreateWithOptions((T)model, x => x.IncludeProperties(propertyName)));
        return result.IsValid ? Array.Empty<string>() : result.Errors.Select(e => e.ErrorMessage);
    };
}
