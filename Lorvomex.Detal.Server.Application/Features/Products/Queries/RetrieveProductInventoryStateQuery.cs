/*
 * MediatR query for the inventory state of a single product identified by ProductId, replying with
 * an IResult of RetrieveProductInventoryStateQueryResponse.
 */
using MediatR;
using Lorvomex.Detal.Server.Application.Features.Products.Responses;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Application.Features.Products.Queries;

public class RetrieveProductInventoryStateQuery
(
    int productId 
) : 
    IRequest<IResult<RetrieveProductInventoryStateQueryResponse>>
{
    public int ProductId { get; } = productId;
}
