/*
 * Query that matches contractors by PESEL. It returns the same
 * RetrieveContractorsFromLorvomexQueryResponse as the NIP query, and its validator applies the
 * shared Pesel rule.
 */
using MediatR;
using Lorvomex.Detal.Server.Application.Features.Contractors.Responses;
using Lorvomex.Detal.Server.Shared.Interfaces;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Application.Features.Contractors.Queries;

public class RetrieveContractorsFromLorvomexByPeselQuery : IRequest<IResult<RetrieveContractorsFromLorvomexQueryResponse>>, IHasPesel
{
	public string Pesel { get; }
	public RetrieveContractorsFromLorvomexByPeselQuery(string pesel) { Pesel = pesel; }
}
