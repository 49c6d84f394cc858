/*
 * MediatR query for payments made on a single date; RetrievePaymentsByDateQueryValidator applies
 * BetweenSqlDateTime to Date before handling.
 */
using MediatR;

using Lorvomex.Detal.Server.Application.Features.Payments.Responses;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Application.Features.Payments.Queries;

public class RetrievePaymentsByDateQuery : IRequest<IResult<RetrievePaymentsByDateQueryResponse>>
{
    public DateTime Date { get; }

    public RetrievePaymentsByDateQuery(DateTime date) => Date = date;
}
