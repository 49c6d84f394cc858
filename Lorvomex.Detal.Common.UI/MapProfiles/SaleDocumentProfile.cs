/*
 * Configures AutoMapper maps from sale-document, correction-reason and sale-by-id query responses
 * to UI view models. The two sale-document element maps fill an empty contractor name with the
 * contractor code. The whole-response maps unwrap each response's collection and map it through
 * the resolving mapper. The sale-by-id and position maps also run in reverse, from view model back
 * to response.
 */
using AutoMapper;
using Lorvomex.Detal.Common.UI.ViewModels;
using Lorvomex.Detal.Server.Application.Features.Sales.Responses;
using System;
using System.Collections.Generic;

namespace Lorvomex.Detal.Common.UI.MapProfiles
{
    public class SaleDocumentProfile : Profile
    {
        public SaleDocumentProfile()
        {
            CreateMap< RetrieveAllSaleDocumentsQueryResponse.SaleDocument, SaleDocumentsViewModel>().AfterMap((source, dest) =>
            {
                // AfterMap runs once member mapping is done, so this sees the mapped name: a null
                // or empty name is replaced by the code, a non-empty one is kept.
                if (String.IsNullOrEmpty(dest.ContractorName))
                {
                    dest.ContractorName = source.ContractorCode;
                }
            });

            CreateMap<RetrieveAllSaleDocumentsByFiltersQueryResponse.SaleDocument, SaleDocumentsViewModel>().AfterMap((source, dest) =>
            {
                if (String.IsNullOrEmpty(dest.ContractorName))
                {
                    dest.ContractorName = source.ContractorCode;
                }
            });
            // Mapping through context.Mapper reuses the element map above, so every item of the
            // resulting list gets the contractor-name fallback.
            CreateMap<RetrieveAllSaleDocumentsQueryResponse, List<SaleDocumentsViewModel>>().ConvertUsing((source, dest, context) => context.Mapper.Map<List<SaleDocumentsViewModel>>(source.SaleDocuments));
            CreateMap<RetrieveAllSaleDocumentsByFiltersQueryResponse, List<SaleDocumentsViewModel>>().ConvertUsing((source, dest, context) => context.Mapper.Map<List<SaleDocumentsViewModel>>(source.SaleDocuments));
            CreateMap<RetrieveAllCorrectionReasonQueryResponse.CorrectionReason, CorrectionReasonsViewModel>();
            CreateMap<RetrieveAllCorrectionReasonQueryResponse, List<CorrectionReasonsViewModel>>().ConvertUsing((source, dest, context) => context.Mapper.Map<List<CorrectionReasonsViewModel>>(source.CorrectionReasons));

            CreateMap<RetrieveSaleByIdQueryResponse.Position, PartialReturnSaleDocumentPositionsViewModel>().ReverseMap();
            CreateMap<RetrieveSaleByIdQueryResponse, PartialReturnSaleDocumentViewModel>().ReverseMap();
        }
    }
}
