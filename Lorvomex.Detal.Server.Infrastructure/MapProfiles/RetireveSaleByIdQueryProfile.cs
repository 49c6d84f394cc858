/*
 * Maps a retrieved sale document and its positions into the sale-by-id response, and then maps
 * that response with its positions into the invoice-issuing response.
 */
using AutoMapper;
using Lorvomex.Detal.Server.Application.Features.Sales.Responses;
using Lorvomex.Detal.Server.Domain.Sales.Data;
using static Lorvomex.Detal.Server.Application.Features.Sales.Responses.RetrieveSaleByIdQueryResponse;

namespace Lorvomex.Detal.Server.Infrastructure.MapProfiles
{
    public class RetireveSaleByIdQueryProfile: Profile
    {
        public RetireveSaleByIdQueryProfile()
        {
            CreateMap<RetrieveSaleDocumentDto, RetrieveSaleByIdQueryResponse>();
            CreateMap<RetrieveSaleDocumentPositionDto, Position>();

            // Neither pair has custom rules, so both depend on member names matching.
            CreateMap<RetrieveSaleByIdQueryResponse, IssueInvoiceCommandResponse>();
            CreateMap<Position, IssueInvoiceCommandResponse.Position>();
        }
    }
}
