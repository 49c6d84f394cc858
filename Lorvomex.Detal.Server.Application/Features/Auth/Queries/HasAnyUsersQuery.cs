/*
 * Parameterless MediatR query answered only by the success or failure of IResult.
 */
using MediatR;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Application.Features.Auth.Queries
{
    public class HasAnyUsersQuery : IRequest<IResult>
    {
    }
}
