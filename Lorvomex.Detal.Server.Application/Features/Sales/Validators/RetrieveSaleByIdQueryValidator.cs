/*
 * Validates a sale-by-id query by applying the shared Id rule extension to its Id property, with
 * no other checks.
 */
using FluentValidation;
using Lorvomex.Detal.Server.Application.Features.Sales.Queries;
using Lorvomex.Detal.Server.Shared.Extensions;

namespace Lorvomex.Detal.Server.Application.Features.Sales.Validators;

public class RetrieveSaleByIdQueryValidator : AbstractValidator<RetrieveSaleByIdQuery>
{
    public RetrieveSaleByIdQueryValidator()
    {
        RuleFor(x => x.Id)
            .Id();
    }
}
