/*
 * FluentValidation rules for RetrieveContractorsFromGUSQuery. Only Nip is checked, by the shared
 * Nip extension; the CancellationToken is not validated.
 */
using FluentValidation;
using Lorvomex.Detal.Server.Application.Features.Contractors.Queries;
using Lorvomex.Detal.Server.Shared.Extensions;

namespace Lorvomex.Detal.Server.Application.Features.Contractors.Validators;

public class RetrieveContractorsFromGUSQueryValidator : AbstractValidator<RetrieveContractorsFromGUSQuery>
{
	public RetrieveContractorsFromGUSQueryValidator()
	{
		RuleFor(x => x.Nip).Nip();
	}
}
