/*
 * Parameterless request for all sale catalogs, answered with a typed IResult.
 */
namespace Lorvomex.Detal.Server.Application.Features.Sales.Queries;

public class RetrieveAllSaleCatalogsQuery : IRequest<IResult<RetrieveAllSaleCatalogsQueryResponse>>
{
}
