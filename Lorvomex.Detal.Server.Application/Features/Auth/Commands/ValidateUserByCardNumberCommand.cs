/*
 * MediatR request checking a card number against a user name, answered with a plain IResult that
 * carries no token or cookie.
 */
using MediatR;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Application.Features.Auth.Commands
{
    public class ValidateUserByCardNumberCommand : IRequest<IResult>
    {
        public string CardNumber { get; }
        public string UserName { get; }

        public ValidateUserByCardNumberCommand(string cardNumber, string userName)
        {
            CardNumber = cardNumber;
            UserName = userName;
        }
    }
}
