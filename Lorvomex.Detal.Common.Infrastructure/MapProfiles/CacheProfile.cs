/*
 * Registers AutoMapper maps from the items nested in several query responses to cache entity
 * types: VAT rates, product kinds, product groups, units of measurement and user permissions.
 * AutoMapper's name-matching convention fills the members, so only the type pairs are declared.
 */
using AutoMapper;
using Lorvomex.Detal.Common.Application.Models.CacheEntities;
using Lorvomex.Detal.Server.Application.Features.Auth.Responses;
using Lorvomex.Detal.Server.Application.Features.Common.Responses;
using Lorvomex.Detal.Server.Application.Features.Products.Responses;
using Lorvomex.Detal.Server.Shared.CacheEntities;

namespace Lorvomex.Detal.Common.Infrastructure.MapProfiles
{
    public class CacheProfile : Profile
    {
        public CacheProfile()
        {
            // Targets are fully qualified because two cache entity namespaces are imported; VAT
            // rates map into the shared one.
            CreateMap<RetrieveAllVatRatesQueryReponse.VatRate, Server.Shared.CacheEntities.VatRate>();
            CreateMap<RetrieveAllProductKindsQueryResponse.Kind, Common.Application.Models.CacheEntities.ProductKind>();
            CreateMap<RetrieveAllProductGroupsWithoutPhotoQueryResponse.ProductGroup, Common.Application.Models.CacheEntities.ProductGroup>();
            CreateMap<RetrieveUnitsOfMeasurementQueryResponse.UnitOfMeasure, Common.Application.Models.CacheEntities.UnitOfMeasure>();
            CreateMap<RetrieveUserPermissionQueryResponse.AppUserPermission, Common.Application.Models.CacheEntities.AppUserPermission>();
        }
    }
}
