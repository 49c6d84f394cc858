/*
 * Registers AutoMapper maps from the query response's unit-of-measure item to UnitOfMeasureModel,
 * and from that model to itself so one instance can be mapped onto another.
 */
using AutoMapper;
using Lorvomex.Detal.Server.Application.Features.Products.Responses;
using Lorvomex.Detal.Server.WebApi.Pages.UnitsOfMeasure;

namespace Lorvomex.Detal.Server.WebApi.MapProfiles;

public class UnitOfMeasuresProfile : Profile
{
    public UnitOfMeasuresProfile()
    {
        CreateMap<UnitOfMeasureModel, UnitOfMeasureModel>();
        
        CreateMap<RetrieveUnitsOfMeasurementQueryResponse.UnitOfMeasure, UnitOfMeasureModel>();
    }
}
