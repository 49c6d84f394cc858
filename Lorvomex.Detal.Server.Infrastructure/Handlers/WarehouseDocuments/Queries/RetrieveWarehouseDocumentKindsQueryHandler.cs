/*
 * Answers the warehouse-document kind query in the same way as the catalog handler. Id and name
 * rows from pos.RetrieveWarehouseDocumentKinds are read into DictionaryItem and copied into the
 * kind entries of the sale-kind response, which is returned as a success.
 */
using MediatR;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Application.Features.Sales.Responses;
using Lorvomex.Detal.Server.Application.Features.WarehouseDocuments.Queries;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.WarehouseDocuments.Queries;

public class RetrieveWarehouseDocumentKindsQueryHandler(
    DapperRepository repository)
    : IRequestHandler<RetrieveWarehouseDocumentKindsQuery, IResult<RetrieveAllSaleKindsQueryResponse>>
{
    public async Task<IResult<RetrieveAllSaleKindsQueryResponse>> Handle(RetrieveWarehouseDocumentKindsQuery request, CancellationToken cancellationToken)
    {
        var kinds = await repository.RetrieveListAsync<DictionaryItem>("pos.RetrieveWarehouseDocumentKinds");

        return Result<RetrieveAllSaleKindsQueryResponse>.Success(
            new RetrieveAllSaleKindsQueryResponse(
                kinds.Select(x => new RetrieveAllSaleKindsQueryResponse.Kind() 
                { 
                    Id = x.Id, 
                    Name = x.Name 
                }).ToList()
            )
        );
    }
}

/// <summary>
/// Row shape shared by both warehouse-document dictionary handlers in this namespace. Name starts
/// as an empty string, so an item that never gets a name assigned holds an empty string rather than
/// null.
/// </summary>
internal class DictionaryItem
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
}
