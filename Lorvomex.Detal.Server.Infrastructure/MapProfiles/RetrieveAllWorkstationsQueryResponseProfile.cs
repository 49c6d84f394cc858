/*
 * Maps the domain workstation entity to the workstation item returned by the all-workstations
 * query, copying members whose names match.
 */
using AutoMapper;
using Lorvomex.Detal.Server.Application.Features.Workstations.Responses;
using Lorvomex.Detal.Server.Domain.Common.Entities;

namespace Lorvomex.Detal.Server.Infrastructure.MapProfiles
{
    public class RetrieveAllWorkstationsQueryResponseProfile : Profile
    {
        public RetrieveAllWorkstationsQueryResponseProfile()
        {
            CreateMap<Workstation, RetrieveAllWorkstationsQueryResponse.Workstation>();
        }
    }
}
