/*
 * Registers AutoMapper maps that copy query response items for VAT rates, settings, additional
 * payment methods, document types and document series into their cache entity types. Every map
 * relies on AutoMapper's default matching of member names, with no custom member rules.
 */
using AutoMapper;
using static Lorvomex.Detal.Server.Application.Features.Common.Queries.RetrieveAllSettingsQuery;
using Lorvomex.Detal.Server.Application.Features.Common.Responses;
using Lorvomex.Detal.Server.Shared.CacheEntities;

namespace Lorvomex.Detal.Server.Infrastructure.MapProfiles
{
    public class CacheProfile : Profile
    {
        public CacheProfile()
        {
            CreateMap<RetrieveAllVatRatesQueryReponse.VatRate, VatRate>();
            CreateMap<Response.Setting, Setting>();
            CreateMap<Response.AdditionalPaymentMethod, AdditionalPaymentMethod>();
            CreateMap<RetrieveDocumentTypesByCharacterQueryResponse.DocumentType, DocumentType>();
            CreateMap<RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie, DocumentSerie>();
        }
    }
}
