/*
 * Validates the admin account form: the user name must not be empty, the new password must pass
 * the shared Password rule, and the repeated password must match it.
 */
using FluentValidation;
using Lorvomex.Detal.Server.Auth.Extensions;
using Lorvomex.Detal.Server.WebApi.Pages.Setup.Models;

namespace Lorvomex.Detal.Server.WebApi.Pages.Initialize.Validators
{
	public class SetupAdminModelValidator : AbstractValidator<SetupAdminModel>
	{
		public SetupAdminModelValidator()
		{
			RuleFor(x => x.UserName).NotEmpty().WithMessage("Nazwa użytkownika nie może być pusta").NotNull().WithMessage("Nazwa użytkownika nie może być pusta");
			RuleFor(x => x.NewPassword).Password();
			// The comparison uses the raw NewPassword value, so a mismatch is reported even when
			// NewPassword fails its own rule.
			RuleFor(x => x.RepeatPassword).Equal(m => m.NewPassword).WithMessage("Obydwa hasła muszą być identyczne");
		}
	}
}
