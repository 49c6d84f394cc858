/*
 * FluentValidation rules for RefreshTokenCommand; both the token and the refresh token must be
 * non-null and non-blank.
 */
using FluentValidation;
using Lorvomex.Detal.Server.Application.Features.Auth.Commands;

namespace Lorvomex.Detal.Server.Application.Features.Auth.Validators
{
    public class RefreshTokenCommandValidator : AbstractValidator<RefreshTokenCommand>
    {
        public RefreshTokenCommandValidator()
        {
            RuleFor(s => s.Token).NotEmpty();
            RuleFor(s => s.RefreshToken).NotEmpty();
        }
    }
}
