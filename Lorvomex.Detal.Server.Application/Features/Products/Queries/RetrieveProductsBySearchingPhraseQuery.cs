/*
 * MediatR query for products matching a search phrase with no filters. It replies with
 * RetrieveProductsBySearchingPhraseQueryResponse, a different type from the one the filtered
 * search query uses.
 */
using MediatR;
using Lorvomex.Detal.Server.Application.Features.Products.Responses;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Application.Features.Products.Queries;

public class RetrieveProductsBySearchingPhraseQuery(string searchingPhrase) : IRequest<IResult<RetrieveProductsBySearchingPhraseQueryResponse>>
{
    public string SearchingPhrase { get; } = searchingPhrase;
}
