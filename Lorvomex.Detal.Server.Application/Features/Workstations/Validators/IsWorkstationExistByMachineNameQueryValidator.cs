/*
 * Rejects an IsWorkstationExistByMachineNameQuery whose MachineName is null, an empty string or
 * only whitespace, since NotEmpty treats all three as empty.
 */
using Lorvomex.Detal.Server.Application.Features.Workstations.Queries;
using FluentValidation;

namespace Lorvomex.Detal.Server.Application.Features.Workstations.Validators;

public class IsWorkstationExistByMachineNameQueryValidator : AbstractValidator<IsWorkstationExistByMachineNameQuery>
{
    public IsWorkstationExistByMachineNameQueryValidator()
    {
        RuleFor(x => x.MachineName)
            .NotEmpty();
    }
}
