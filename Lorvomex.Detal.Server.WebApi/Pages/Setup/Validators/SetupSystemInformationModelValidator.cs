/*
 * Validates the system information form. The client number and the account manager name are
 * required. The phone must be filled and accepted by PhoneAttribute. The email must be filled and
 * pass FluentValidation's EmailAddress check. Each failing check reports its own message.
 */
using System.ComponentModel.DataAnnotations;
using FluentValidation;
using Lorvomex.Detal.Server.WebApi.Pages.Initialize.Models;

namespace Lorvomex.Detal.Server.WebApi.Pages.Setup.Validators
{
	public class SetupSystemInformationModelValidator : AbstractValidator<SetupModel.SetupSystemInformationModel>
	{
		public SetupSystemInformationModelValidator()
		{
			RuleFor(s => s.ClientNumber)
				.NotEmpty()
				.WithMessage("Pole 'Numer klienta' jest wymagane");

			RuleFor(s => s.AccountManagerName)
				.NotEmpty()
				.WithMessage("Pole 'Nazwa opiekuna' jest wymagane");

			RuleFor(s => s.AccountManagerPhone)
				.NotEmpty()
				.WithMessage("Pole 'Numer telefonu' jest wymagane")
				.Must(s => new PhoneAttribute().IsValid(s))
				.WithMessage("Wprowadzono nieprawidłowy numer telefonu");

			RuleFor(s => s.AccountManagerEmail)
				.NotEmpty()
				.WithMessage("Pole 'Adres email' jest wymagane")
				.EmailAddress()
				.WithMessage("Wprowadzono nieprawidłowy adres email");
		}
	}
}
