/*
 * Checks a password change. The new password must pass the shared Password rule, and the repeated
 * password must match it exactly. The current password has no rule here.
 */
using Lorvomex.Detal.Server.Auth.Extensions;
using Lorvomex.Detal.Server.WebApi.Pages.Profile.Models;
using FluentValidation;

namespace Lorvomex.Detal.Server.WebApi.Pages.Profile.Validators;

public class ChangePasswordModelValidator : AbstractValidator<ChangePasswordModel>
{
    public ChangePasswordModelValidator()
    {
        RuleFor(x => x.NewPassword)
            .Password();

        RuleFor(x => x.RepeatPassword)
            .Equal(m => m.NewPassword)
                .WithMessage("Obydwa hasła muszą być identyczne");
    }
}
