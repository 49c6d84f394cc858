/*
 * FluentValidation rules for UpdateContractorCommand: only Name must be non-empty, and Id and the
 * other fields are not checked here.
 */
using FluentValidation;
using Lorvomex.Detal.Server.Application.Features.Contractors.Commands;

namespace Lorvomex.Detal.Server.Application.Features.Contractors.Validators;
public class UpdateContractorCommandValidator : AbstractValidator<UpdateContractorCommand>
{
	public UpdateContractorCommandValidator()
	{
		RuleFor(x => x.Name).NotEmpty();
	}
}
