/*
 * Records cash deposits and issues sale-document payments against the database. IssueDeposit
 * builds a Payment from the caller's values and from workstation settings read through the cache.
 * It then runs a stored procedure to issue the payment and writes a PaymentHistory row with the
 * outcome, whether the procedure succeeded or failed. IssuePayments hands each sale-document
 * payment to the payment repository one at a time. Stored-procedure calls and history writes go
 * through the Dapper repository, while sale-document payments go through the payment repository.
 */
using Lorvomex.Detal.DataAccess.Extensions;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Domain.Payments.Business;
using Lorvomex.Detal.Server.Domain.Payments.Business.Values;
using Lorvomex.Detal.Server.Domain.Payments.Entities;
using Lorvomex.Detal.Server.Domain.Payments.Ports;
using Lorvomex.Detal.Server.Domain.Payments.Repository;
using Lorvomex.Detal.Server.Infrastructure.Cache;
using static Lorvomex.Detal.Server.Shared.WellKnown.AppEnums;
using Microsoft.Extensions.Logging;
using System.Data;
using System.Data.SqlClient;

namespace Lorvomex.Detal.Server.Infrastructure.Adapters.Lorvomex;
public class PaymentStorage : IPaymentStorage
{
    private readonly ILogger<PaymentStorage> logger;
    private readonly IPaymentRepository paymentRepository;
    private readonly DapperRepository dapperRepository;
    private readonly IWorkstationCache workstationCache;

    public PaymentStorage(ILogger<PaymentStorage> logger, IPaymentRepository paymentRepository, DapperRepository dapperRepository, IWorkstationCache workstationCache)
    {
        this.logger = logger;
        this.paymentRepository = paymentRepository;
        this.dapperRepository = dapperRepository;
        this.workstationCache = workstationCache;
    }

    /// <summary>
    /// Maps workstation settings to the registry, document type and series used for card, cash and
    /// voucher payments. If the cache returns no settings, every field is null. The voucher fields
    /// come from the first additional-payment entry whose method id equals
    /// AdditionalPaymentMethodId, and they stay null when no entry matches.
    /// </summary>
    private async Task<PaymentCharacteristics> CreateCharacteristics(int workstationId, int? AdditionalPaymentMethodId)
    {
        var workstationSettings = await workstationCache.GetSettings(workstationId);
        var additionalPaymentSettings = workstationSettings?.AdditionalPaymentSettings?.FirstOrDefault(x => x.AdditionalPaymentMethodId == AdditionalPaymentMethodId);
        return new PaymentCharacteristics
        {
            CardDocumentType = workstationSettings?.PaymentCardDocumentTypeId,
            CardDocumentSerie = workstationSettings?.PaymentCardDocumentSerieId,
            CardRegistry = workstationSettings?.CardRegistryId,
            CashDocumentType = workstationSettings?.PaymentCashDocumentTypeId,
            CashDocumentSerie = workstationSettings?.PaymentCashDocumentSerieId,
            CashRegistry = workstationSettings?.CashRegistryId,
            VoucherDocumentType = additionalPaymentSettings?.PaymentDocumentTypeId,
            VoucherDocumentSerie = additionalPaymentSettings?.PaymentDocumentSerieId,
            VoucherRegistry = additionalPaymentSettings?.RegistryId
        };
    }

    public async Task<PaymentStatus> IssueDeposit(int userId, int workstationId, int? AdditionalPaymentMethodId, decimal value, string description, PaymentType paymentType)
    {
        // IssueDate is local time here and is converted to UTC only for the history row.
        var deposit = new Payment(userId, DateTime.Now, paymentType);
        logger.LogInformation("Rozpoczęto przetwarzanie wpłaty o guid {Guid}", deposit.Guid);

        // These building steps run outside the try block, so an exception from them propagates and
        // no history row is written.
        deposit.AddCharacteristics(await CreateCharacteristics(workstationId, AdditionalPaymentMethodId));
        deposit.AddDescription(description);
        deposit.Deposit(value);

        int? idPn = null;
        PaymentStatus status;
        // A failure of the stored procedure is logged and turned into PaymentStatus.Error instead
        // of being thrown, so the caller learns of it only through the returned status.
        try
        {
            idPn = await IssuePayment(deposit);
            status = PaymentStatus.Ok;
            logger.LogInformation("Poprawnie utworzono wpłatę o id {idPn}", idPn);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Wystąpił błąd podczas wystawienia dokumentu wpłaty");
            status = PaymentStatus.Error;
        }

        // The history row is written for both outcomes; on failure PaymentId stays null because
        // idPn is assigned only when IssuePayment returns.
        var history = new PaymentHistory
        {
            Guid = deposit.Guid,
            UserId = deposit.UserId,
            Value = deposit.Value,
            PaymentType = deposit.PaymentType,
            PaymentId = idPn,
            Status = status,
            OperationType = deposit.OperationType,
            DateUtc = deposit.IssueDate.ToUniversalTime()
        };
        // This call is not inside the try, so a failure saving history propagates even after the
        // payment was issued.
        await SavePaymentHistory(history);

        return status;
    }

    public async Task IssuePayments(Guid saleDocumentGuid, IEnumerable<SaleDocumentPayment> payments)
    {
        logger.LogInformation("Rozpoczęto publikację płatności");

        // Payments are issued one after another; if one throws, the rest are skipped and those
        // already issued are not undone here. An empty sequence only writes the two log lines.
        foreach (var payment in payments)
        {
            await paymentRepository.IssueAsync(payment);
        }

        logger.LogInformation("Poprawnie utworzono płatności do dokumentu sprzedaży {saleDocumentGuid}", saleDocumentGuid);
    }

    /// <summary>
    /// Passes the deposit's guid, user, registry, document type and series, operation type,
    /// description and value to the stored procedure and returns the integer it yields, which
    /// IssueDeposit records as the payment id.
    /// </summary>
    private async Task<int> IssuePayment(Payment deposit)
    {
        List<SqlParameter> parameters = new List<SqlParameter>()
            .AddParameter(new SqlParameter("@Guid", SqlDbType.UniqueIdentifier) { Value = deposit.Guid })
            .AddParameter(new SqlParameter("@UserId", SqlDbType.Int) { Value = deposit.UserId })
            .AddParameter(new SqlParameter("@PaymentRegistryId", SqlDbType.Int) { Value = deposit.PaymentRegistry })
            .AddParameter(new SqlParameter("@DocumentTypeId", SqlDbType.Int) { Value = deposit.DocumentType })
            .AddParameter(new SqlParameter("@DocumentSerieId", SqlDbType.Int) { Value = deposit.DocumentSerie })
            .AddParameter(new SqlParameter("@OperationType", SqlDbType.Int) { Value = deposit.OperationType })
            .AddParameter(new SqlParameter("@Description", SqlDbType.NVarChar) { Value = deposit.Description })
            .AddParameter(new SqlParameter("@PaymentValue", SqlDbType.Decimal) { Value = deposit.Value });

        return await dapperRepository.ExecuteProcedureAsync<int>("pos.PublishWithdrawalOrDepositCommand_IssuePayment", parameters);
    }

    private Task SavePaymentHistory(PaymentHistory history)
        => dapperRepository.InsertOrUpdateAsync(history);
}
