/*
 * MediatR request carrying a card number and a workstation id for card login, answered with a
 * non-generic IResult; its properties are get-only, so values are fixed at construction.
 */
using MediatR;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Common.Application.Features.Auth.Commands
{
    public class LoginByCardCommand : IRequest<IResult>
    {
        public string CardNumber { get; }
        public string? Password { get; }

        public int WorkstationId { get; }

        public LoginByCardCommand(string cardNumber, int workstationid)
        {
            CardNumber = cardNumber;
            WorkstationId = workstationid;
        }
    }
}
