/*
 * MediatR request for a token issued against a card number at a workstation, answered with an
 * access token, a refresh token and an expiry in IssueTokenCommandResponse.
 */
using MediatR;
using Lorvomex.Detal.Server.Application.Features.Auth.Responses;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Application.Features.Auth.Commands
{
    public class IssueTokenByCardNumberCommand : IRequest<IResult<IssueTokenCommandResponse>>
    {
        public int WorkstationId { get; }
        public string CardNumber { get; }
        /// <summary>
        /// Version must parse with System.Version.TryParse, or
        /// IssueTokenByCardNumberCommandValidator rejects the command.
        /// </summary>
        public string Version { get; }

        public IssueTokenByCardNumberCommand(int workstationId, string cardNumber, string version)
        {
            WorkstationId = workstationId;
            CardNumber = cardNumber;
            Version = version;
        }
    }
}
