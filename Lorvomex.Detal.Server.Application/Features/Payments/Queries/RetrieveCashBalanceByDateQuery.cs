/*
 * MediatR query for cash balances on a single date; RetrieveCashBalanceByDateQueryValidator
 * applies BetweenSqlDateTime to Date before handling.
 */
using MediatR;

using Lorvomex.Detal.Server.Application.Features.Payments.Responses;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Application.Features.Payments.Queries;

public class RetrieveCashBalanceByDateQuery : IRequest<IResult<RetrieveCashBalanceByDateQueryResponse>>
{
    public DateTime Date { get; }

    public RetrieveCashBalanceByDateQuery(DateTime date) => Date = date;
}
