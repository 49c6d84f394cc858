/*
 * Maps the client's login commands, by password and by card number, onto the server's
 * token-issuing commands, with members matched by name through AutoMapper conventions.
 */
using AutoMapper;
using Lorvomex.Detal.Common.Application.Features.Auth.Commands;
using Lorvomex.Detal.Server.Application.Features.Auth.Commands;

namespace Lorvomex.Detal.Common.Infrastructure.MapProfiles
{
    public class LoginUserCommandProfile : Profile
    {
        public LoginUserCommandProfile()
        {
            CreateMap<LoginCommand, IssueTokenByPasswordCommand>();
            CreateMap<LoginByCardCommand, IssueTokenByCardNumberCommand>();
        }
    }
}
