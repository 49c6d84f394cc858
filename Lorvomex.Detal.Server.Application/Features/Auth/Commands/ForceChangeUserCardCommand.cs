/*
 * MediatR request that sets a new card number for the user given by id, answered with a plain
 * IResult.
 */
using MediatR;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Application.Features.Auth.Commands
{
    public class ForceChangeUserCardCommand : IRequest<IResult>
    {
        public int UserId { get; }
        public string NewCardNumber { get; init; }

        /// <summary>
        /// UserId is fixed here, and NewCardNumber is set through an object initializer.
        /// </summary>
        public ForceChangeUserCardCommand(int userId)
        {
            UserId = userId;
        }
    }
}
