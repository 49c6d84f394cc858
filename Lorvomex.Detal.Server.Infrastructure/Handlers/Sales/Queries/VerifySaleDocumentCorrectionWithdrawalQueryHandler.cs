/*
 * Checks, before a sale document correction is issued, whether paying out its refund would be
 * allowed. It requires an authenticated user and a recognized workstation, then builds a
 * withdrawal through the payment factory. The withdrawal's registry and value are passed to
 * pos.PublishWithdrawalCommand_VerifyInMinus, which returns a payment status. That status becomes
 * either success or one of three failure codes; within this handler the withdrawal is used only
 * for this check.
 */
namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Sales.Queries;

using System.Data;
using System.Data.SqlClient;
using Application.Features.Sales.Queries;
using Server.Auth.Services;
using DataAccess.Extensions;
using DataAccess.Repositories;
using Domain.Payments.Ports;
using MediatR;
using Shared.Wrappers;
using Lorvomex.Detal.Server.Application.Features;

public class VerifySaleDocumentCorrectionWithdrawalQueryHandler : IRequestHandler<VerifySaleDocumentCorrectionWithdrawalQuery, IResult>
{
    private readonly DapperRepository dapperRepository;
    private readonly ICurrentAppUserService currentAppUserService;
    private readonly ICurrentWorkstationService currentWorkstationService;
    private readonly IPaymentFactory paymentFactory;

    public VerifySaleDocumentCorrectionWithdrawalQueryHandler(
        DapperRepository dapperRepository,
        ICurrentAppUserService currentAppUserService,
        ICurrentWorkstationService currentWorkstationService,
        IPaymentFactory paymentFactory)
    {
        this.dapperRepository = dapperRepository;
        this.currentAppUserService = currentAppUserService;
        this.currentWorkstationService = currentWorkstationService;
        this.paymentFactory = paymentFactory;
    }

    public async Task<IResult> Handle(VerifySaleDocumentCorrectionWithdrawalQuery request, CancellationToken cancellationToken)
    {
        var appUser = this.currentAppUserService.User();
        // A missing user and a missing workstation both fail with UNAUTHORIZED. They are checked
        // in that order, before any database call.
        if (appUser is null)
        {
            return Result.Fail("Unable to authenticate user", ErrorCode.UNAUTHORIZED);
        }

        var workstation = this.currentWorkstationService.Workstation();
        if (workstation is null)
        {
            return Result.Fail("Unable to recognize workstation", ErrorCode.UNAUTHORIZED);
        }

        // Only a Card refund maps to card payment; every other refund type is treated as cash.
        var refundType = request.RefundType == Shared.WellKnown.AppEnums.RefundType.Card
            ? Shared.WellKnown.AppEnums.PaymentType.Card
            : Shared.WellKnown.AppEnums.PaymentType.Cash;

        // The value is forced negative whatever sign the caller sent. For example, 40.00 and
        // -40.00 both become -40.00.
        var refundValue = -Math.Abs(request.RefundValue);

        var withdrawal = await this.paymentFactory.CreateForSaleDocumentCorrection(
            appUser.Id,
            refundType,
            refundValue,
            request.SaleDocumentId,
            request.SaleDocumentId.ToString(),
            DateTime.Now.Date,
            workstation.Id);

        var status = await this.VerifyInMinus(withdrawal);

        // Any status other than Ok, CritInMinus and CritLimitExc, including a newly added enum
        // value, falls through to FAILED_VALIDATION.
        return status switch
        {
            Shared.WellKnown.AppEnums.PaymentStatus.Ok => Result.Success(),
            Shared.WellKnown.AppEnums.PaymentStatus.CritInMinus => Result.Fail("Wystawienie korekty dokumentu sprzedaży spowodowałoby utworzenie minusowego stanu rejestru", ErrorCode.WITHDRAWAL_IN_MINUS),
            Shared.WellKnown.AppEnums.PaymentStatus.CritLimitExc => Result.Fail("Wystawienie korekty dokumentu sprzedaży spowodowałoby przekroczenie limitu kredytu rejestru", ErrorCode.WITHDRAWAL_EXCEED_LIMIT),
            _ => Result.Fail("Nie udało się zweryfikować możliwości wypłaty dla korekty", ErrorCode.FAILED_VALIDATION),
        };
    }

    private Task<Shared.WellKnown.AppEnums.PaymentStatus> VerifyInMinus(
        Domain.Payments.Business.SaleDocumentPayment withdrawal)
    {
        // Only the registry id and the payment value go to the procedure. The user, date and
        // document id set on the withdrawal play no part in the check.
        var parameters = new List<SqlParameter>().AddParameter(
                new SqlParameter("@PaymentRegistryId", SqlDbType.Int) { Value = withdrawal.PaymentRegistry })
            .AddParameter(new SqlParameter("@PaymentValue", SqlDbType.Decimal) { Value = withdrawal.PaymentValue });

        return this.dapperRepository.ExecuteProcedureAsync<Shared.WellKnown.AppEnums.PaymentStatus>(
            "pos.PublishWithdrawalCommand_VerifyInMinus",
            parameters);
    }
}
