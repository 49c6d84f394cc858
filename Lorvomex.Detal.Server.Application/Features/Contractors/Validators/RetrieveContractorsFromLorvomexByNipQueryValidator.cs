/*
 * FluentValidation rules for RetrieveContractorsFromLorvomexByNipQuery. It uses the same shared
 * Nip extension as the GUS query validator, so both checks on Nip are the same.
 */
using FluentValidation;
using Lorvomex.Detal.Server.Application.Features.Contractors.Queries;
using Lorvomex.Detal.Server.Shared.Extensions;

namespace Lorvomex.Detal.Server.Application.Features.Contractors.Validators;

public class RetrieveContractorsFromLorvomexByNipQueryValidator : AbstractValidator<RetrieveContractorsFromLorvomexByNipQuery>
{
	public RetrieveContractorsFromLorvomexByNipQueryValidator()
	{
		RuleFor(x => x.Nip).Nip();
	}
}
