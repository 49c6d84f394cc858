/*
 * Parameterless request for all sale kinds, answered with a typed IResult.
 */
namespace Lorvomex.Detal.Server.Application.Features.Sales.Queries;

public class RetrieveAllSaleKindsQuery : IRequest<IResult<RetrieveAllSaleKindsQueryResponse>>
{
}
