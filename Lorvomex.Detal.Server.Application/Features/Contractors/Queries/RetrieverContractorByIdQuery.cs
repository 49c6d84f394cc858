/*
 * Query for one contractor by id. Id keeps a public setter, so it can change after construction,
 * and its validator applies the shared Id rule.
 */
using MediatR;
using Lorvomex.Detal.Server.Application.Features.Contractors.Responses;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Application.Features.Contractors.Queries;

public class RetrieveContractorByIdQuery : IRequest<IResult<ContractorResponse>>
{
	public int Id { get; set; }
	public RetrieveContractorByIdQuery(int id) { Id = id; }
}
