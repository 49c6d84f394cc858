/*
 * FluentValidation rules for RetrieveContractorsFromLorvomexByPeselQuery. Its one rule passes
 * Pesel through the shared Pesel extension from Shared.Extensions.
 */
using FluentValidation;
using Lorvomex.Detal.Server.Application.Features.Contractors.Queries;
using Lorvomex.Detal.Server.Shared.Extensions;

namespace Lorvomex.Detal.Server.Application.Features.Contractors.Validators;

public class RetrieveContractorsFromLorvomexByPeselQueryValidator : AbstractValidator<RetrieveContractorsFromLorvomexByPeselQuery>
{
	public RetrieveContractorsFromLorvomexByPeselQueryValidator()
	{
		RuleFor(x => x.Pesel).Pesel();
	}
}
