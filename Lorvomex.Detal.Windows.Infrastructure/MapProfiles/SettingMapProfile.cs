/*
 * AutoMapper maps between the Setting DTO and the setting query responses and add/edit commands.
 * ReverseMap makes each map two-way, so a command such as AddEditSettingByCompanyIdAndGuidCommand
 * maps onto a Setting and back.
 */
using AutoMapper;
using Lorvomex.Detal.Common.Application.Features.Settings.Commands;
using Lorvomex.Detal.Common.Application.Features.Settings.Responses;
using Lorvomex.Detal.Common.DAL.DTO;

namespace Lorvomex.Detal.Windows.Infrastructure.MapProfiles
{
    public class SettingMapProfile : Profile
    {
        public SettingMapProfile()
        {
            CreateMap<Setting, RetrieveSettingsByCompanyQueryResponse.Setting>().ReverseMap();
            CreateMap<Setting, RetrieveSettingQueryResponse>().ReverseMap();
            CreateMap<Setting, AddEditSettingCommand>().ReverseMap();
            CreateMap<Setting, AddEditSettingByCompanyIdAndGuidCommand>().ReverseMap();
        }
    }
}
