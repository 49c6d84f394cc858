/*
 * MediatR query that combines a product group with optional filters: a search phrase, nullable
 * lower and upper price bounds, a nullable integer sorting choice and an out-of-stock flag. Null
 * bounds and sorting are stored as null, not replaced by defaults. It replies with
 * RetrieveProductsQueryResponse, like the plain group query.
 */
using MediatR;
using Lorvomex.Detal.Server.Application.Features.Products.Responses;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Application.Features.Products.Queries;

public class RetrieveProductsByGroupAndFiltersQuery
(
    int groupId, 
    string searchingPhrase, 
    decimal? minPriceFilter, 
    decimal? maxPriceFilter, 
    int? sorting, 
    bool outOfStockProduct
) 
    : IRequest<IResult<RetrieveProductsQueryResponse>>
{
    public int GroupId { get; } = groupId;
    public string SearchingPhrase { get; } = searchingPhrase;
    public decimal? MinPriceFilter { get; } = minPriceFilter;
    public decimal? MaxPriceFilter { get; } = maxPriceFilter;
    public int? Sorting { get; } = sorting;
    public bool OutOfStockProduct { get; } = outOfStockProduct;
}
