/*
 * MediatR query for products matching a search phrase, with optional nullable price bounds and
 * sorting plus an out-of-stock flag. Unlike the group filter query, its price properties are named
 * MinPrice and MaxPrice, and it has its own response type.
 */
using MediatR;
using Lorvomex.Detal.Server.Application.Features.Products.Responses;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Application.Features.Products.Queries;

public class RetrieveProductsBySearchingPhraseAndFiltersQuery
(
    string searchingPhrase, 
    decimal? minPrice, 
    decimal? maxPrice, 
    int? sorting,
    bool outOfStockProduct
)
    : IRequest<IResult<RetrieveProductsBySearchingPhraseAndFiltersQueryResponse>>
{
    public string SearchingPhrase { get; } = searchingPhrase;
    public decimal? MinPrice { get; } = minPrice;
    public decimal? MaxPrice { get; } = maxPrice;
    public int? Sorting { get; } = sorting;
    public bool OutOfStockProduct { get; } = outOfStockProduct;
}
