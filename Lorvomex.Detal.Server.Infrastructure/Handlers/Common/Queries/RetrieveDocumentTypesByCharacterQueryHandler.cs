/*
 * Lists the document types of a given character. The requested character is passed as an Int to
 * pos.RetrieveDocumentTypesByCharacterQuery, each returned row is mapped into a DocumentType
 * response item, and the list is wrapped in a successful result. Unlike the single-type lookup, it
 * also carries SettlementTerm and converts Character into the DocumentCharacter enum.
 */
using MediatR;
using Lorvomex.Detal.DataAccess.Extensions;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Application.Features.Common.Queries;
using Lorvomex.Detal.Server.Application.Features.Common.Responses;
using Lorvomex.Detal.Server.Domain.Common.Data;
using Lorvomex.Detal.Server.Shared.Wrappers;
using Lorvomex.Detal.Server.Shared.WellKnown;
using System.Data;
using System.Data.SqlClient;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Common.Queries;

public class RetrieveDocumentTypesByCharacterQueryHandler : IRequestHandler<RetrieveDocumentTypesByCharacterQuery, IResult<RetrieveDocumentTypesByCharacterQueryResponse>>
{
    private readonly DapperRepository dapperRepository;

    public RetrieveDocumentTypesByCharacterQueryHandler(DapperRepository dapperRepository)
    {
        this.dapperRepository = dapperRepository;
    }

    public async Task<IResult<RetrieveDocumentTypesByCharacterQueryResponse>> Handle(RetrieveDocumentTypesByCharacterQuery request, CancellationToken cancellationToken)
    {
        // The character is sent as the @DocumentCharacter parameter, typed Int.
        var model = await this.dapperRepository.RetrieveListAsync<RetrieveDocumentTypesByCharacterQueryDto>(
            "pos.RetrieveDocumentTypesByCharacterQuery",
            new List<SqlParameter>().AddParameter("@DocumentCharacter", SqlDbType.Int, request.DocumentCharacter));

        // A null list from the repository yields a null collection in the response rather than an
        // empty one. The cast on Character does not check that the stored integer is a defined
        // DocumentCharacter member.
        var response = new RetrieveDocumentTypesByCharacterQueryResponse(
            model?.Select(dto => new RetrieveDocumentTypesByCharacterQueryResponse.DocumentType()
            {
                Id = dto.Id,
                Code = dto.Code,
                Name = dto.Name,
                Character = (LorvomexEnums.DocumentCharacter)dto.Character,
                CorrectionTypeId = dto.CorrectionTypeId,
                CorrectionSerieId = dto.CorrectionSerieId,
                RelatedTypeId = dto.RelatedTypeId,
                RelatedSerieId = dto.RelatedSerieId,
                Active = dto.Active,
                IsZeroVatRate = dto.IsZeroVatRate,
                VatRegistry = dto.VatRegistry,
                JPKDocumentKind = dto.JPKDocumentKind,
                JPK_V7Attributes = dto.JPK_V7Attributes,
                AccountingPattern = dto.AccountingPattern,
                SettlementTerm = dto.SettlementTerm,
            }).ToList());

        // There is no empty-result check, so zero matching types still produce Success.
        return Result<RetrieveDocumentTypesByCharacterQueryResponse>.Success(response);
    }
}
