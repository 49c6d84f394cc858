/*
 * MediatR request for a token issued against a user name and password at a workstation, answered
 * with the same IssueTokenCommandResponse as the card-number variant.
 */
using MediatR;
using Lorvomex.Detal.Server.Application.Features.Auth.Responses;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Application.Features.Auth.Commands
{
    public class IssueTokenByPasswordCommand : IRequest<IResult<IssueTokenCommandResponse>>
    {
        public int WorkstationId { get; }
        public string UserName { get; }
        public string Password { get; }
        /// <summary>
        /// User name, password and Version are all checked by IssueTokenByPasswordCommandValidator;
        /// Version must parse as System.Version.
        /// </summary>
        public string Version { get; }

        public IssueTokenByPasswordCommand(int workstationId, string userName, string password, string version)
        {
            WorkstationId = workstationId;
            UserName = userName;
            Password = password;
            Version = version;
        }
    }
}
