/*
 * Query that matches contractors by NIP and returns ContractorResponse items inside
 * RetrieveContractorsFromLorvomexQueryResponse. RetrieveContractorsFromLorvomexByNipQueryValidator
 * applies the shared Nip rule.
 */
using MediatR;
using Lorvomex.Detal.Server.Application.Features.Contractors.Responses;
using Lorvomex.Detal.Server.Shared.Interfaces;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Application.Features.Contractors.Queries;

public class RetrieveContractorsFromLorvomexByNipQuery : IRequest<IResult<RetrieveContractorsFromLorvomexQueryResponse>>, IHasNip
{
	public string Nip { get; }
	public RetrieveContractorsFromLorvomexByNipQuery(string nip) { Nip = nip; }
}
