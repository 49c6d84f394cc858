/*
 * MediatR request with no input data; its handler returns a wrapped
 * RetrieveAllWorkstationsQueryResponse.
 */
using MediatR;
using Lorvomex.Detal.Server.Application.Features.Workstations.Responses;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Application.Features.Workstations.Queries;

public class RetrieveAllWorkstationsQuery : IRequest<IResult<RetrieveAllWorkstationsQueryResponse>>
{
}
