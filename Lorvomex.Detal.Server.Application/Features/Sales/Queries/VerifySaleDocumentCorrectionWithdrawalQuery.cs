/*
 * Record request verifying a correction withdrawal for a sale document from a refund type and
 * refund value. It is answered with an untyped IResult.
 */
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Server.Application.Features.Sales.Queries;

public record VerifySaleDocumentCorrectionWithdrawalQuery(
        int SaleDocumentId,
        AppEnums.RefundType RefundType,
        decimal RefundValue) : IRequest<IResult>;
