/*
 * FluentValidation rule requiring LogInDateUtc to have Kind Utc, which every instance meets
 * because the constructor uses DateTime.UtcNow.
 */
using FluentValidation;
using Lorvomex.Detal.Server.Application.Features.Auth.Commands;

namespace Lorvomex.Detal.Server.Application.Features.Auth.Validators
{
    public class LoggedInUserCommandValidator : AbstractValidator<LoggedInUserCommand>
    {
        public LoggedInUserCommandValidator()
        {
            RuleFor(x => x.LogInDateUtc).Must(x => x.Kind == DateTimeKind.Utc);
        }
    }
}
