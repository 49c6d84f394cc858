/*
 * Answers the warehouse-document catalog query by loading id and name rows from
 * pos.RetrieveWarehouseDocumentCatalogs through the Dapper repository. Each row is copied
 * one-to-one into a catalog entry of the sale-catalog response, which is returned wrapped in a
 * success result.
 */
using MediatR;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Application.Features.Sales.Responses;
using Lorvomex.Detal.Server.Application.Features.WarehouseDocuments.Queries;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.WarehouseDocuments.Queries;

public class RetrieveWarehouseDocumentCatalogsQueryHandler(
    DapperRepository repository) 
    : IRequestHandler<RetrieveWarehouseDocumentCatalogsQuery, IResult<RetrieveAllSaleCatalogsQueryResponse>>
{
    public async Task<IResult<RetrieveAllSaleCatalogsQueryResponse>> Handle(RetrieveWarehouseDocumentCatalogsQuery request, CancellationToken cancellationToken)
    {
        var catalogs = await repository.RetrieveListAsync<DictionaryItem>("pos.RetrieveWarehouseDocumentCatalogs");

        // There is no failure branch here: an empty list yields a success holding an empty list,
        // and a repository exception propagates to the caller.
        return Result<RetrieveAllSaleCatalogsQueryResponse>.Success(
            new RetrieveAllSaleCatalogsQueryResponse(
                catalogs.Select(x => new RetrieveAllSaleCatalogsQueryResponse.Catalog 
                { 
                    Id = x.Id, 
                    Name = x.Name 
                }).ToList()
            )
        );
    }
}
