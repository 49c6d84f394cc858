/*
 * Validates a card-change request by passing the new number to the shared CardNumber rule.
 */
using FluentValidation;
using Lorvomex.Detal.Server.Auth.Extensions;
using Lorvomex.Detal.Server.WebApi.Pages.Users.Models;
using System.Diagnostics.CodeAnalysis;

namespace Lorvomex.Detal.Server.WebApi.Pages.Users.Validators
{
	[ExcludeFromCodeCoverage]
	public class ChangeCardModelValidator
		: AbstractValidator<ChangeCardModel>
	{
		public ChangeCardModelValidator() {
			// The accepted format is defined by the CardNumber rule extension, not here.
			RuleFor(x => x.NewCardNumber)
				.CardNumber();
		}
	}
}
