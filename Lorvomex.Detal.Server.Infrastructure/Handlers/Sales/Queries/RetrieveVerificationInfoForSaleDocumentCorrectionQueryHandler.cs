/*
 * Fetches, as a single row from pos.RetrieveVerificationInfoForSaleDocumentCorrection, the
 * correction state of a sale document along with the matching warehouse-side values. These are the
 * buffer flags, the has-correction flags, and the correction type and series ids. The request's
 * document id and its service-only flag go in as Int and Bit parameters. The result is always a
 * success.
 */
namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Sales.Queries;

using System.Data;
using System.Data.SqlClient;
using Application.Features.Sales.Queries;
using Application.Features.Sales.Responses;
using DataAccess.Repositories;
using Domain.Sales.Data;
using MediatR;
using Shared.Wrappers;

public class RetrieveVerificationInfoForSaleDocumentCorrectionQueryHandler : IRequestHandler<RetrieveVerificationInfoForSaleDocumentCorrectionQuery, IResult<RetrieveVerificationInfoForSaleDocumentCorrectionQueryResponse>>
{
    private readonly DapperRepository dapperRepository;

    public RetrieveVerificationInfoForSaleDocumentCorrectionQueryHandler(DapperRepository dapperRepository)
    {
        this.dapperRepository = dapperRepository;
    }

    public async Task<IResult<RetrieveVerificationInfoForSaleDocumentCorrectionQueryResponse>> Handle(RetrieveVerificationInfoForSaleDocumentCorrectionQuery request, CancellationToken cancellationToken)
    {
        var parameters = new List<SqlParameter>
        {
            new SqlParameter("@DocumentId", SqlDbType.Int) { Value = request.SaleDocumentId },
            new SqlParameter("@HasOnlyServicePositions", SqlDbType.Bit) { Value = request.HasOnlyServicePositions }
        };

        var row = await this.dapperRepository.RetrieveAsync<RetrieveVerificationInfoForSaleDocumentCorrectionDto>(
            "pos.RetrieveVerificationInfoForSaleDocumentCorrection", parameters);

        // When the procedure returns no row, every flag becomes false and the four type and series
        // ids stay null. Callers therefore cannot tell a missing document from one that is neither
        // a buffer nor corrected.
        var response = new RetrieveVerificationInfoForSaleDocumentCorrectionQueryResponse(
            row?.IsSaleDocumentBuffer ?? false,
            row?.SaleDocumentHasCorrection ?? false,
            row?.SaleDocumentCorrectionTypeId,
            row?.SaleDocumentCorrectionSerieId,
            row?.IsWarehouseDocumentBuffer ?? false,
            row?.WarehouseDocumentHasCorrection ?? false,
            row?.WarehouseCorrectionTypeId,
            row?.WarehouseCorrectionSerieId);

        return Result<RetrieveVerificationInfoForSaleDocumentCorrectionQueryResponse>.Success(response);
    }
}
