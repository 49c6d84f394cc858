/*
 * Builds SaleToPOIRequest messages for terminal operations: payment, refund, card acquisition,
 * cancellation, transaction status, daily report, diagnosis, login and logout.
 */
using Adyen.Model.TerminalApi.Message;
using zaltelin.Payments.Adyen.Models;

namespace zaltelin.Payments.Adyen.Wrappers;

public interface IAdyenLocalWrapper
{
    /// <summary>
    /// The amount-based builders share these defaults: PLN currency, no app info, null service and
    /// transaction ids, and card confirmation printing turned on.
    /// </summary>
    SaleToPOIRequest GetPaymentRequest(
        decimal value,
        string currency = "PLN",
        AdyenAppInfo? adyenAppInfo = null,
        string? serviceId = null,
        string? transactionGuid = null,
        bool isBlikPayment = false,
        bool printCardConfirmation = true
    );

    /// <summary>
    /// Takes the id for this cancel request and, separately, the service id of the active
    /// transaction to cancel.
    /// </summary>
    SaleToPOIRequest GetCancelSellRequest(string serviceId, string activeTransactionServiceId);

    /// <summary>
    /// Identifies the earlier transaction by lastTransactionServiceId, which is separate from the
    /// new request's serviceId.
    /// </summary>
    SaleToPOIRequest GetTransactionStatusRequest(
        string serviceId,
        string lastTransactionServiceId,
        bool printCardConfirmation = true
    );

    /// <summary>
    /// Unlike GetPaymentRequest it has no isBlikPayment flag; its other parameters and defaults
    /// match.
    /// </summary>
    SaleToPOIRequest GetCardAcquisitionRequest(
        decimal value,
        string currency = "PLN",
        AdyenAppInfo? adyenAppInfo = null,
        string? serviceId = null,
        string? transactionGuid = null,
        bool printCardConfirmation = true
    );

    /// <summary>
    /// Has the same parameter set and defaults as card acquisition, with the amount passed in
    /// value.
    /// </summary>
    SaleToPOIRequest GetRefundRequest(
        decimal value,
        string currency = "PLN",
        AdyenAppInfo? adyenAppInfo = null,
        string? serviceId = null,
        string? transactionGuid = null,
        bool printCardConfirmation = true
    );

    SaleToPOIRequest GetDailyReportRequest(string serviceId);

    SaleToPOIRequest GetDiagnosisRequest(string serviceId);

    /// <summary>
    /// Login takes a whole login model, while logout needs only a service id.
    /// </summary>
    SaleToPOIRequest GetLoginRequest(AdyenLoginModel loginModel);

    SaleToPOIRequest GetLogoutRequest(string serviceId);
}
