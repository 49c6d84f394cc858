/*
 * Validates RetrieveWorkstationSettingsByIdQuery with a single rule chain on its Id property,
 * built by the Id extension imported from the shared extensions namespace.
 */
using Lorvomex.Detal.Server.Application.Features.Workstations.Queries;
using FluentValidation;
using Lorvomex.Detal.Server.Shared.Extensions;

namespace Lorvomex.Detal.Server.Application.Features.Workstations.Validators;

public class RetrieveWorkstationSettingsByIdQueryValidator : AbstractValidator<RetrieveWorkstationSettingsByIdQuery>
{
    public RetrieveWorkstationSettingsByIdQueryValidator()
    {
        RuleFor(x => x.Id)
            .Id();
    }
}
