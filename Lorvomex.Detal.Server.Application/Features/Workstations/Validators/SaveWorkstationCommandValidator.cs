/*
 * Rejects a SaveWorkstationCommand whose MachineName is null, empty or whitespace; this validator
 * checks no other property of the command.
 */
using Lorvomex.Detal.Server.Application.Features.Workstations.Commands;
using FluentValidation;

namespace Lorvomex.Detal.Server.Application.Features.Workstations.Validators;

public class SaveWorkstationCommandValidator : AbstractValidator<SaveWorkstationCommand>
{
    public SaveWorkstationCommandValidator()
    {
        RuleFor(x => x.MachineName)
            .NotEmpty();
    }
}
