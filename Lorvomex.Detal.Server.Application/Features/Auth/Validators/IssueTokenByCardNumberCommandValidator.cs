/*
 * FluentValidation rules for IssueTokenByCardNumberCommand, checking the card number and version
 * string; WorkstationId has no rule.
 */
using FluentValidation;
using Lorvomex.Detal.Server.Application.Features.Auth.Commands;

namespace Lorvomex.Detal.Server.Application.Features.Auth.Validators
{
    public class IssueTokenByCardNumberCommandValidator : AbstractValidator<IssueTokenByCardNumberCommand>
    {
        public IssueTokenByCardNumberCommandValidator()
        {
            RuleFor(s => s.CardNumber).NotEmpty();
            RuleFor(s => s.Version).NotEmpty().Must(s => Version.TryParse(s, out var result)).WithMessage("Invalid version string");
        }
    }
}
