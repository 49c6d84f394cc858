/*
 * Issues a register withdrawal for the signed-in user at the current workstation and records every
 * attempt in a payment history record. Handle builds a Payment from the request and the
 * workstation's cached withdrawal settings. While a serializable data scope is open, it runs a
 * stored procedure that reports whether the withdrawal would go below zero or past a credit limit.
 * Only a Success status leads to the issuing procedure and a commit. Other statuses roll back, and
 * an exception becomes Error. The history record is written after the scope ends, whatever the
 * status, and the status is then mapped to the returned result.
 */
using System.Data;
using System.Data.SqlClient;
using MediatR;
using Microsoft.Extensions.Logging;
using Lorvomex.Detal.DataAccess.Extensions;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Application.Features.Payments.Commands;
using Lorvomex.Detal.Server.Auth.Abstractions;
using Lorvomex.Detal.Server.Auth.Services;
using Lorvomex.Detal.Server.Domain.Payments.Business;
using Lorvomex.Detal.Server.Domain.Payments.Business.Values;
using Lorvomex.Detal.Server.Domain.Payments.Entities;
using Lorvomex.Detal.Server.Infrastructure.Cache;
using Lorvomex.Detal.Server.Shared.Wrappers;
using Lorvomex.Detal.Server.Application.Features;
using PaymentStatus = Lorvomex.Detal.Server.Shared.WellKnown.AppEnums.PaymentStatus;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Payments.Commands;

public class PublishWithdrawalCommandHandler : IRequestHandler<PublishWithdrawalCommand, IResult>
{
    private readonly DapperRepository _dapperRepository;
    private readonly ICurrentAppUserService _currentAppUserService;
    private readonly ICurrentWorkstationService _currentWorkstationService;
    private readonly IWorkstationCache _workstationCache;
    private readonly ILogger<PublishWithdrawalCommandHandler> _logger;

    public PublishWithdrawalCommandHandler(DapperRepository dapperRepository,
        ICurrentAppUserService currentAppUserService,
        ICurrentWorkstationService currentWorkstationService,
        IWorkstationCache workstationCache,
        ILogger<PublishWithdrawalCommandHandler> logger)
    {
        _dapperRepository = dapperRepository;
        _currentAppUserService = currentAppUserService;
        _currentWorkstationService = currentWorkstationService;
        _workstationCache = workstationCache;
        _logger = logger;
    }


    /// <summary>
    /// Authentication and workstation checks come first, so no Payment is built and no history is
    /// written when either is missing.
    /// </summary>
    public async Task<IResult> Handle(PublishWithdrawalCommand request, CancellationToken cancellationToken)
    {
        var user = _currentAppUserService.User();
        if (user == null)
            return Result.Fail("Unable to authenticate user", ErrorCode.UNAUTHORIZED);

        var workstation = _currentWorkstationService.Workstation();
        if (workstation == null)
            return Result.Fail("Unable to recognize workstation", ErrorCode.UNAUTHORIZED);

        // The issue date is local server time; it is converted to UTC only for the history record
        // below.
        var withdrawal = new Payment(user.Id, DateTime.Now, request.PaymentType);

        _logger.LogInformation("Rozpoczęto przetwarzanie wypłaty o guid {Guid}", withdrawal.Guid);
        
        withdrawal.AddCharacteristics(await GetPaymentCharacteristics(workstation));
        withdrawal.AddDescription(request.Description);
        withdrawal.Withdraw(request.Value);

        // withdrawalId stays null unless the issue procedure returns, so a failed attempt's
        // history has no payment id; status is assigned on every path through the try/catch.
        int? withdrawalId = null;
        PaymentStatus status;

        // Przeprowadź operację i utrwal
        try
        {
            // Verification and issue both run while this Serializable scope is open; commit
            // happens only after a successful issue, and the using declaration disposes the scope
            // at the end of the try on every branch.
            using var scope = await _dapperRepository.BeginScope(IsolationLevel.Serializable);

            _logger.LogInformation("Weryfikacja utworzenia wartości rejestru [{Guid}] na minus", withdrawal.Guid);
            status = await VerifyPaymentIssue(withdrawal);

            // Example: a procedure result of InsufficientFunds rolls back with no document issued
            // and is later returned as WITHDRAWAL_IN_MINUS.
            switch (status)
            {
                case PaymentStatus.Success:
                    // Wystaw dokument płatności
                    withdrawalId = await IssueWithdrawalPayment(withdrawal);
                    _logger.LogInformation("Poprawnie utworzono wypłatę o id {idPn}", withdrawalId);
                    scope.Commit();
                    break;

                case PaymentStatus.InsufficientFunds:
                    _logger.LogError("Wystawienie dokumentu wypłaty spowodowałoby utworzenie minusowego stanu rejestru");
                    scope.Rollback();
                    break;

                case PaymentStatus.CreditLimitExceeded:
                    _logger.LogError("Wystawienie dokumentu wypłaty spowodowałoby przekroczenie limitu kredytu rejestru");
                    scope.Rollback();
                    break;
                // Any other status, including Error if the procedure returns it, is rolled back
                // without its own log entry and later reported as WITHDRAWAL_FAILED_ISSUE.
                default:
                    scope.Rollback();
                    break;
            }
        }
        catch (Exception e)
        {
            // Exceptions from opening the scope, verifying, issuing or committing all land here;
            // if the issue returned but the commit threw, withdrawalId already holds the returned
            // id when the history is saved.
            _logger.LogError(e, "Wystąpił błąd podczas wystawienia dokumentu wypłaty");
            status = PaymentStatus.Error;
        }

        // Saved outside the try block, so it runs for every outcome, failures included, and an
        // exception here is not caught by this handler.
        await SaveWithdrawalHistory(new PaymentHistory()
        {
            Guid = withdrawal.Guid,
            UserId = withdrawal.UserId,
            Value = withdrawal.Value,
            PaymentType = withdrawal.PaymentType,
            PaymentId = withdrawalId,
            Status = status,
            OperationType = withdrawal.OperationType,
            DateUtc = withdrawal.IssueDate.ToUniversalTime()
        });

        return status switch
        {
            PaymentStatus.Success => Result.Success(),
            PaymentStatus.InsufficientFunds => Result.Fail("Issuing a withdrawal would create a negative register balance", ErrorCode.WITHDRAWAL_IN_MINUS),
            PaymentStatus.CreditLimitExceeded => Result.Fail("Issuing a withdrawal would exceed a register credit limit", ErrorCode.WITHDRAWAL_EXCEED_LIMIT),
            _ => Result.Fail(ErrorCode.WITHDRAWAL_FAILED_ISSUE)
        };
    }

    /// <summary>
    /// Reads the workstation's cached settings by id; when none are found every field is null, and
    /// the card, cash and voucher groups each supply a document type, document series and registry.
    /// </summary>
    private async Task<PaymentCharacteristics> GetPaymentCharacteristics(CurrentWorkstation workstation)
    {
        var settings = await _workstationCache.GetSettings(workstation.Id);
        return new PaymentCharacteristics
        {
            CardDocumentType = settings?.WithdrawalCardDocumentTypeId,
            CardDocumentSerie = settings?.WithdrawalCardDocumentSerieId,
            CardRegistry = settings?.CardRegistryId,

            CashDocumentType = settings?.WithdrawalCashDocumentTypeId,
            CashDocumentSerie = settings?.WithdrawalCashDocumentSerieId,
            CashRegistry = settings?.CashRegistryId,

            VoucherDocumentType = settings?.WithdrawalVoucherDocumentTypeId,
            VoucherDocumentSerie = settings?.WithdrawalVoucherDocumentSerieId,
            VoucherRegistry = settings?.VoucherRegistryId
        };
    }

    /// <summary>
    /// Sends the payment's registry and amount to the verification procedure and reads its result
    /// as a PaymentStatus.
    /// </summary>
    private Task<PaymentStatus> VerifyPaymentIssue(Payment withdrawal)
    {
        var args = new List<SqlParameter>()
            .AddParameter(new SqlParameter("@PaymentRegistryId", SqlDbType.Int) { Value = withdrawal.PaymentRegistry })
            .AddParameter(new SqlParameter("@PaymentValue", SqlDbType.Decimal) { Value = withdrawal.Value });

        return _dapperRepository.ExecuteProcedureAsync<PaymentStatus>("pos.PublishWithdrawalCommand_VerifyInMinus", args);
    }

    /// <summary>
    /// Passes the payment's guid, user, registry, document type and series, operation type,
    /// description and amount to the issuing procedure and returns the int it yields, which Handle
    /// logs as the new payment id.
    /// </summary>
    private async Task<int> IssueWithdrawalPayment(Payment withdrawal)
    {
        var args = new List<SqlParameter>()
            .AddParameter(new SqlParameter("@Guid", SqlDbType.UniqueIdentifier) { Value = withdrawal.Guid })
            .AddParameter(new SqlParameter("@UserId", SqlDbType.Int) { Value = withdrawal.UserId })
            .AddParameter(new SqlParameter("@PaymentRegistryId", SqlDbType.Int) { Value = withdrawal.PaymentRegistry })
            .AddParameter(new SqlParameter("@DocumentTypeId", SqlDbType.Int) { Value = withdrawal.DocumentType })
            .AddParameter(new SqlParameter("@DocumentSerieId", SqlDbType.Int) { Value = withdrawal.DocumentSerie })
            .AddParameter(new SqlParameter("@OperationType", SqlDbType.Int) { Value = withdrawal.OperationType })
            .AddParameter(new SqlParameter("@Description", SqlDbType.NVarChar) { Value = withdrawal.Description })
            .AddParameter(new SqlParameter("@PaymentValue", SqlDbType.Decimal) { Value = withdrawal.Value });

        return await _dapperRepository.ExecuteProcedureAsync<int>(
                "pos.PublishWithdrawalOrDepositCommand_IssuePayment",
                args);
    }

    /// <summary>
    /// Writes the history through the same repository; no result is checked.
    /// </summary>
    private Task SaveWithdrawalHistory(PaymentHistory history) =>
        _dapperRepository.InsertOrUpdateAsync(history);
}
