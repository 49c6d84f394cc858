/*
 * FluentValidation rules for IssueCookieCommand; NotEmpty fails on a null, empty or
 * whitespace-only user name or password.
 */
using FluentValidation;
using Lorvomex.Detal.Server.Application.Features.Auth.Commands;

namespace Lorvomex.Detal.Server.Application.Features.Auth.Validators
{
    public class IssueCookieCommandValidator : AbstractValidator<IssueCookieCommand>
    {
        public IssueCookieCommandValidator()
        {
            RuleFor(s => s.UserName).NotEmpty();
            RuleFor(s => s.Password).NotEmpty();
        }
    }
}
