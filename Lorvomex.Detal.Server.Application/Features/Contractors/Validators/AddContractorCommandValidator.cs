/*
 * FluentValidation rules for AddContractorCommand. Code must be non-empty and at most 40
 * characters, so a 41-character code fails, and Name must be non-empty.
 */
using FluentValidation;
using Lorvomex.Detal.Server.Application.Features.Contractors.Commands;

namespace Lorvomex.Detal.Server.Application.Features.Contractors.Validators;
public class AddContractorCommandValidator : AbstractValidator<AddContractorCommand>
{
	public AddContractorCommandValidator()
	{
		RuleFor(x => x.Code).NotEmpty().Length(1, 40);
		RuleFor(x => x.Name).NotEmpty();
	}
}
