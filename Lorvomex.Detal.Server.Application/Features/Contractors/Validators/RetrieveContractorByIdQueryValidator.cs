/*
 * FluentValidation rules for RetrieveContractorByIdQuery. Its only rule applies the shared Id
 * extension from Shared.Extensions to the Id property.
 */
using FluentValidation;
using Lorvomex.Detal.Server.Application.Features.Contractors.Queries;
using Lorvomex.Detal.Server.Shared.Extensions;

namespace Lorvomex.Detal.Server.Application.Features.Contractors.Validators;
public class RetrieveContractorByIdQueryValidator : AbstractValidator<RetrieveContractorByIdQuery>
{
	public RetrieveContractorByIdQueryValidator()
	{
		RuleFor(x => x.Id).Id();
	}
}
