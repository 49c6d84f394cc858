/*
 * Empty MediatR request for a token refresh, carrying no data and answered with an IResult.
 */
using MediatR;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Common.Application.Features.Auth.Commands
{
    public class RefreshTokenCommand : IRequest<IResult>
    {
    }
}
