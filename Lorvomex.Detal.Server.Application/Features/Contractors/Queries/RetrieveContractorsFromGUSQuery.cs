/*
 * Query for contractors from GUS by NIP, answered with RetrieveContractorsFromGUSQueryResponse. It
 * carries its own CancellationToken, captured in the constructor.
 * RetrieveContractorsFromGUSQueryValidator checks only Nip, using the shared Nip rule.
 */
using MediatR;
using Lorvomex.Detal.Server.Application.Features.Contractors.Responses;
using Lorvomex.Detal.Server.Shared.Interfaces;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Application.Features.Contractors.Queries;

public class RetrieveContractorsFromGUSQuery : IRequest<IResult<RetrieveContractorsFromGUSQueryResponse>>, IHasNip
{
	public string Nip { get; }
	public CancellationToken CancellationToken { get; }

	public RetrieveContractorsFromGUSQuery(string nip, CancellationToken cancellationToken)
	{
		Nip = nip;
		CancellationToken = cancellationToken;
	}
}
