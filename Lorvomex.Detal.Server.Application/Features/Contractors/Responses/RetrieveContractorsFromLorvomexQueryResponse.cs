/*
 * Wraps a read-only list of ContractorResponse items for the NIP and PESEL queries. A null input
 * becomes an empty list.
 */
namespace Lorvomex.Detal.Server.Application.Features.Contractors.Responses;

public class RetrieveContractorsFromLorvomexQueryResponse
{
	public IReadOnlyList<ContractorResponse> Contractors { get; }

	public RetrieveContractorsFromLorvomexQueryResponse(IReadOnlyList<ContractorResponse> contractors)
	{
		Contractors = contractors ?? new List<ContractorResponse>();
	}
}
