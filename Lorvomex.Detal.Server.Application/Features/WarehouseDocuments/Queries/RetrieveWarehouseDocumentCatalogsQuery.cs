/*
 * Parameterless MediatR query for warehouse document catalogs, reusing the sales catalogs response
 * type inside an IResult.
 */
using MediatR;
using Lorvomex.Detal.Server.Application.Features.Sales.Responses;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Application.Features.WarehouseDocuments.Queries;

public class RetrieveWarehouseDocumentCatalogsQuery : IRequest<IResult<RetrieveAllSaleCatalogsQueryResponse>>
{
}
