/*
 * FluentValidation rules for IssueTokenByPasswordCommand, checking user name, password and version
 * string; WorkstationId has no rule.
 */
using FluentValidation;
using Lorvomex.Detal.Server.Application.Features.Auth.Commands;

namespace Lorvomex.Detal.Server.Application.Features.Auth.Validators
{
    public class IssueTokenByPasswordCommandValidator : AbstractValidator<IssueTokenByPasswordCommand>
    {
        public IssueTokenByPasswordCommandValidator()
        {
            RuleFor(s => s.UserName).NotEmpty();
            RuleFor(s => s.Password).NotEmpty();
            // Uses the same version check as the card-number validator, so "1.2" passes and "1"
            // fails.
            RuleFor(s => s.Version).NotEmpty().Must(s => Version.TryParse(s, out var result)).WithMessage("Invalid version string");
        }
    }
}
