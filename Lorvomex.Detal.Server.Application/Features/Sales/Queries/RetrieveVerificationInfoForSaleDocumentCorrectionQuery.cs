/*
 * Record request for correction verification info on one sale document, with a flag for
 * service-only positions.
 */
namespace Lorvomex.Detal.Server.Application.Features.Sales.Queries;

public record RetrieveVerificationInfoForSaleDocumentCorrectionQuery(
        int SaleDocumentId,
        bool HasOnlyServicePositions) : IRequest<IResult<RetrieveVerificationInfoForSaleDocumentCorrectionQueryResponse>>;
