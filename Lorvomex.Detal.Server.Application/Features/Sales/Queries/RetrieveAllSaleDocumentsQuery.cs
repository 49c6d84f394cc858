/*
 * Parameterless request for all sale documents, answered with a typed IResult.
 */
namespace Lorvomex.Detal.Server.Application.Features.Sales.Queries;

public class RetrieveAllSaleDocumentsQuery : IRequest<IResult<RetrieveAllSaleDocumentsQueryResponse>>
{
}
