/*
 * Loads a single document type by id through the pos.RetrieveDocumentTypeQuery stored procedure
 * and copies its columns one for one into a DocumentTypeModel, which is returned inside a
 * successful result. The handler has no failure path of its own, so how the repository treats a
 * missing row decides the outcome.
 */
using MediatR;
using Lorvomex.Detal.DataAccess.Extensions;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Application.Features.Common.Queries;
using Lorvomex.Detal.Server.Domain.Common.Data;
using System.Data;
using System.Data.SqlClient;
using Lorvomex.Detal.Server.Shared.Wrappers;
using Lorvomex.Detal.Server.Application.Features.Common.Responses;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Common.Queries;

public class RetrieveDocumentTypeQueryHandler : IRequestHandler<RetrieveDocumentTypeQuery, IResult<RetrieveDocumentTypeQueryResponse>>
{
    private readonly DapperRepository dapperRepository;

    public RetrieveDocumentTypeQueryHandler(DapperRepository dapperRepository)
    {
        this.dapperRepository = dapperRepository;
    }

    public async Task<IResult<RetrieveDocumentTypeQueryResponse>> Handle(RetrieveDocumentTypeQuery request, CancellationToken cancellationToken)
    {
        // Only one row is read, and the id goes out as an Int parameter named @Id.
        var model = await this.dapperRepository.RetrieveAsync<RetrieveDocumentTypeQueryDto>(
            "pos.RetrieveDocumentTypeQuery",
            new List<SqlParameter>().AddParameter("@Id", SqlDbType.Int, request.Id)
        );

        // model is dereferenced without a null check, so if the repository yields null, reading
        // model.Id throws a NullReferenceException instead of producing a Fail result.
        var response = new RetrieveDocumentTypeQueryResponse(
            new RetrieveDocumentTypeQueryResponse.DocumentTypeModel()
            {
                Id = model.Id,
                Code = model.Code,
                Name = model.Name,
                Character = model.Character,
                CorrectionTypeId = model.CorrectionTypeId,
                CorrectionSerieId = model.CorrectionSerieId,
                RelatedTypeId = model.RelatedTypeId,
                RelatedSerieId = model.RelatedSerieId,
                Active = model.Active,
                IsZeroVatRate = model.IsZeroVatRate,
                VatRegistry = model.VatRegistry,
                JPKDocumentKind = model.JPKDocumentKind,
                JPK_V7Attributes = model.JPK_V7Attributes,
                AccountingPattern = model.AccountingPattern
            });
        // Success is returned unconditionally once the mapping completes.
        return Result<RetrieveDocumentTypeQueryResponse>.Success(response);
    }
}
