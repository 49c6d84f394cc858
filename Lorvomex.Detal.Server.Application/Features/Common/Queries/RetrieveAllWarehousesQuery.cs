/*
 * Parameterless MediatR request for all warehouses, answered through an IResult-wrapped response.
 */
using MediatR;
using Lorvomex.Detal.Server.Application.Features.Common.Responses;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Application.Features.Common.Queries
{
    public class RetrieveAllWarehousesQuery : IRequest<IResult<RetrieveAllWarehousesQueryReponse>>
    {
    }
}
