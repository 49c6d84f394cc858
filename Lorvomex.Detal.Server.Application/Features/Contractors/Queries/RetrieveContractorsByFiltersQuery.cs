/*
 * Query for contractors that match a search phrase, with an optional sorting value, answered with
 * a list of ContractorResponse. Sorting is a nullable int, so null means that no sorting value was
 * given.
 */
using MediatR;
using Lorvomex.Detal.Server.Application.Features.Contractors.Responses;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Application.Features.Contractors.Queries;

public class RetrieveContractorsByFiltersQuery : IRequest<IResult<List<ContractorResponse>>>
{
	public RetrieveContractorsByFiltersQuery(string SearchingPhrase, int? sorting)
	{
		this.SearchingPhrase = SearchingPhrase;
		Sorting = sorting;
	}

	public string SearchingPhrase { get; }

	public int? Sorting { get; }
}
