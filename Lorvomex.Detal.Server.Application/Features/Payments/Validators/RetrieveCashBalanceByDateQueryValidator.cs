/*
 * Validates RetrieveCashBalanceByDateQuery with a single rule that passes Date to the
 * BetweenSqlDateTime extension from Shared.Extensions.
 */
using FluentValidation;

using Lorvomex.Detal.Server.Application.Features.Payments.Queries;
using Lorvomex.Detal.Server.Shared.Extensions;

namespace Lorvomex.Detal.Server.Application.Features.Payments.Validators;

public class RetrieveCashBalanceByDateQueryValidator : AbstractValidator<RetrieveCashBalanceByDateQuery>
{
    public RetrieveCashBalanceByDateQueryValidator() => RuleFor(x => x.Date).BetweenSqlDateTime();
}
