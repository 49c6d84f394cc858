/*
 * Maps product query rows into the product response, including their prices and units. Price and
 * unit rows carry prefixed member names, so each target member is pointed at its prefixed source
 * explicitly, while products map by matching names.
 */
using AutoMapper;
using Lorvomex.Detal.Server.Application.Features.Products.Responses;
using Lorvomex.Detal.Server.Domain.Products.Data;
using Lorvomex.Detal.Server.Shared.Utilty;

namespace Lorvomex.Detal.Server.Infrastructure.MapProfiles;
public class RetrieveAllProductsQueryProfile : Profile
{
    public RetrieveAllProductsQueryProfile()
    {
        CreateMap<RetrieveProductsQueryDto.RetrieveProducts, RetrieveProductsQueryResponse.Product>();
        // The currency is passed through Currency.Normalize rather than copied, so the response
        // carries the normalized form of the stored currency.
        CreateMap<RetrieveProductsQueryDto.RetrievePrices, RetrieveProductsQueryResponse.Price>()
            .ForMember(d => d.Currency, o => o.MapFrom(s => Currency.Normalize(s.PriceCurrency)))
            .ForMember(d => d.Kind, o => o.MapFrom(s => s.PriceKind))
            .ForMember(d => d.Type, o => o.MapFrom(s => s.PriceType))
            .ForMember(d => d.Value, o => o.MapFrom(s => s.PriceValue));

        CreateMap<RetrieveProductsQueryDto.RetrieveUnits, RetrieveProductsQueryResponse.Unit>()
            .ForMember(d => d.Id, o => o.MapFrom(s => s.UnitId))
            .ForMember(d => d.Name, o => o.MapFrom(s => s.UnitName))
            .ForMember(d => d.Value, o => o.MapFrom(s => s.UnitValue))
            .ForMember(d => d.IsDefault, o => o.MapFrom(s => s.UnitIsDefault))
            .ForMember(d => d.Multiplier, o => o.MapFrom(s => s.UnitMultiplier));
    }
}
