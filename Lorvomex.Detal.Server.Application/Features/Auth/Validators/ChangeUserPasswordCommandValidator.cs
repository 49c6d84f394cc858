/*
 * Validates a forced password change with FluentValidation, rejecting it when NewPassword is null,
 * empty or only whitespace.
 */
using FluentValidation;

using Lorvomex.Detal.Server.Application.Features.Auth.Commands;

namespace Lorvomex.Detal.Server.Application.Features.Auth.Validators;

public class ChangeUserPasswordCommandValidator : AbstractValidator<ForceChangeUserPasswordCommand>
{
    public ChangeUserPasswordCommandValidator()
    {
        RuleFor(x => x.NewPassword).NotEmpty();
    }
}
