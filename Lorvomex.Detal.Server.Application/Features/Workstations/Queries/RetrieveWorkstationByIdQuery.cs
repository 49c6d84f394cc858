/*
 * MediatR request carrying one integer Id that is set only through the constructor; its handler
 * returns a wrapped RetrieveWorkstationByIdQueryResponse.
 */
using MediatR;
using Lorvomex.Detal.Server.Application.Features.Workstations.Responses;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Application.Features.Workstations.Queries;

public class RetrieveWorkstationByIdQuery : IRequest<IResult<RetrieveWorkstationByIdQueryResponse>>
{
    public int Id { get; }

    public RetrieveWorkstationByIdQuery(int id)
    {
        Id = id;
    }
}
