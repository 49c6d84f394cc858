/*
 * Registers AutoMapper profiles that turn query DTOs from the product and auth data layers into
 * application response objects. AutoMapper finds these Profile subclasses and applies their maps
 * whenever a handler maps a DTO to one of the listed response types. Product queries return one
 * flat row per product, so the same RetrieveProductQueryDto feeds the product response and its
 * Price and Unit shapes. Members with matching names copy by convention; members with different
 * names are wired by hand.
 */
using AutoMapper;
using Lorvomex.Detal.Server.Application.Features.Products.Responses;
using Lorvomex.Detal.Server.Auth.Data;
using Lorvomex.Detal.Server.Domain.Products.Data;
using Lorvomex.Detal.Server.Shared.Utilty;
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Server.Infrastructure.MapProfiles
{
    public class RetrieveProductQueryProfile : Profile
    {
        public RetrieveProductQueryProfile()
        {
            // Only members whose names match between the DTO and the response are copied here;
            // anything renamed is handled by the maps below.
            CreateMap<RetrieveProductQueryDto, RetrieveProductQueryResponse>();

            // The DTO keeps price data in flat fields prefixed with "Price", so each member is
            // mapped explicitly. Currency also passes through Currency.Normalize rather than being
            // copied as is.
            CreateMap<RetrieveProductQueryDto, RetrieveProductQueryResponse.Price>()
                .ForMember(d => d.Currency,
                    o => o.MapFrom(s => Currency.Normalize(s.PriceCurrency)))
                .ForMember(d => d.Kind,
                    o => o.MapFrom(s => s.PriceKind))
                .ForMember(d => d.Type,
                    o => o.MapFrom(s => s.PriceType))
                .ForMember(d => d.Value,
                    o => o.MapFrom(s => s.PriceValue));

            // Same flat-to-nested approach as for price, using the DTO's "Unit"-prefixed fields.
            CreateMap<RetrieveProductQueryDto, RetrieveProductQueryResponse.Unit>()
                .ForMember(d => d.Id,
                    o => o.MapFrom(s => s.UnitId))
                .ForMember(d => d.Name,
                    o => o.MapFrom(s => s.UnitName))
                .ForMember(d => d.Value,
                    o => o.MapFrom(s => s.UnitValue))
                .ForMember(d => d.IsDefault,
                    o => o.MapFrom(s => s.UnitIsDefault))
                .ForMember(d => d.Multiplier,
                    o => o.MapFrom(s => s.UnitMultiplier));
        }
    }

    public class RetrieveProductsQueryProfile : Profile
    {
        public RetrieveProductsQueryProfile()
        {
            CreateMap<RetrieveProductQueryDto, RetrieveProductsQueryResponse.Product>();

            // Mirrors the single-product price map, but targets the list response's own nested
            // Price type.
            CreateMap<RetrieveProductQueryDto, RetrieveProductsQueryResponse.Price>()
                .ForMember(d => d.Currency,
                    o => o.MapFrom(s => Currency.Normalize(s.PriceCurrency)))
                .ForMember(d => d.Kind,
                    o => o.MapFrom(s => s.PriceKind))
                .ForMember(d => d.Type,
                    o => o.MapFrom(s => s.PriceType))
                .ForMember(d => d.Value,
                    o => o.MapFrom(s => s.PriceValue));

            CreateMap<RetrieveProductQueryDto, RetrieveProductsQueryResponse.Unit>()
                .ForMember(d => d.Id,
                    o => o.MapFrom(s => s.UnitId))
                .ForMember(d => d.Name,
                    o => o.MapFrom(s => s.UnitName))
                .ForMember(d => d.Value,
                    o => o.MapFrom(s => s.UnitValue))
                .ForMember(d => d.IsDefault,
                    o => o.MapFrom(s => s.UnitIsDefault))
                .ForMember(d => d.Multiplier,
                    o => o.MapFrom(s => s.UnitMultiplier));
        }
    }

    public class RetrieveProductWithAttachmentsQueryProfile : Profile
    {
        public RetrieveProductWithAttachmentsQueryProfile()
        {
            CreateMap<RetrieveProductAttachmentQueryDto, RetrieveProductWithAttachmentsQueryResponse.Attachment>();
            // Maps one response type onto another, so the shared product members can be reused
            // when attachments are added.
            CreateMap<RetrieveProductQueryResponse, RetrieveProductWithAttachmentsQueryResponse>();
        }
    }

    public class RetrieveUserLogInHistoryQueryProfile : Profile
    {
        public RetrieveUserLogInHistoryQueryProfile()
        {
            CreateMap<UserLogInHistoryDto, Application.Features.Auth.Responses.RetrieveUserLogInHistoryQueryResponse.UserLogInHistory>()
                .ForMember(
                    x => x.LogInDateUtc,
                    x => x.MapFrom(x => x.LogInDateUtc.AsUniversalTime().ToLocalTime())
                );
        }
    }

    public class RetrieveUserQueryProfile : Profile
    {
        public RetrieveUserQueryProfile()
        {
            // Relies entirely on members having the same names in UserDto and the response.
            CreateMap<UserDto, Application.Features.Auth.Responses.RetrieveUserQueryResponse>();
        }
    }
}
