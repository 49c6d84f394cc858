/*
 * Maps a user record from the auth data layer to the ERP user item of the all-users response,
 * matching members by name.
 */
using AutoMapper;
using Lorvomex.Detal.Server.Application.Features.Auth.Responses;
using Lorvomex.Detal.Server.Auth.Data;

namespace Lorvomex.Detal.Server.Infrastructure.MapProfiles
{
    public class RetrieveAllUsersQueryProfile : Profile
    {
        public RetrieveAllUsersQueryProfile()
        {
            CreateMap<UserDto, RetrieveAllUsersQueryResponse.ErpUser>();
        }



    }
}
