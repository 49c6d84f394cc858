/*
 * Validates a password change: the new password must pass the shared Password rule, and the repeat
 * must equal it.
 */
using FluentValidation;
using Lorvomex.Detal.Server.Auth.Extensions;
using Lorvomex.Detal.Server.WebApi.Pages.Users.Models;
using System.Diagnostics.CodeAnalysis;

namespace Lorvomex.Detal.Server.WebApi.Pages.Users.Validators
{
	[ExcludeFromCodeCoverage]
	public class ChangePasswordModelValidator
		: AbstractValidator<ChangePasswordModel>
	{
		public ChangePasswordModelValidator() {
			RuleFor(x => x.NewPassword)
				.Password();
		
			// Runs separately from the Password rule; any difference, including case or spacing,
			// fails with this message.
			RuleFor(x => x.RepeatPassword)
				.Equal(m => m.NewPassword)
				.WithMessage("Obydwa hasła muszą być identyczne");
		}
	}
}
