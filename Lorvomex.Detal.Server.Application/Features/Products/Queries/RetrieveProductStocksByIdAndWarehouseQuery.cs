/*
 * MediatR query over several products at once. ProductIds keeps the caller's list instance rather
 * than a copy, so later changes to that list show through the query.
 */
using MediatR;
using Lorvomex.Detal.Server.Application.Features.Products.Responses;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Application.Features.Products.Queries;

public class RetrieveProductStocksByIdAndWarehouseQuery
(
    List<int> productIds
) : IRequest<IResult<RetrieveProductStocksByIdAndWarehouseQueryResponse>>
{
    public List<int> ProductIds { get; } = productIds;
}
