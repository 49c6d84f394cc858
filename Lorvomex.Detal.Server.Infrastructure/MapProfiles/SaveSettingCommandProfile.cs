/*
 * Registers AutoMapper maps from SaveSettingCommand's nested setting, additional payment method
 * and gift card types onto the domain entities, matching members by name.
 */
using AutoMapper;
using Lorvomex.Detal.Server.Application.Features.Common.Commands;
using Lorvomex.Detal.Server.Domain.Common.Entities;

namespace Lorvomex.Detal.Server.Infrastructure.MapProfiles
{
	public class SaveSettingCommandProfile : Profile
	{
		public SaveSettingCommandProfile()
		{
			CreateMap<SaveSettingCommand.Setting, Setting>();
			CreateMap<SaveSettingCommand.AdditionalPaymentMethod, AdditionalPaymentMethod>();
			CreateMap<SaveSettingCommand.GiftCard, GiftCard>();
		}
	}
}
