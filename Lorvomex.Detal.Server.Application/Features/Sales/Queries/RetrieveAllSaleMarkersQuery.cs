/*
 * Parameterless request for all sale markers, answered with a typed IResult.
 */
namespace Lorvomex.Detal.Server.Application.Features.Sales.Queries;

public class RetrieveAllSaleMarkersQuery : IRequest<IResult<RetrieveAllSaleMarkersQueryResponse>>
{
}
