/*
 * Converts Adyen terminal API payment and reconciliation responses into this library's terminal
 * data and daily report models.
 */
using Adyen.Model.TerminalApi;
using zaltelin.Payments.Adyen.Models;

namespace zaltelin.Payments.Adyen.Mappers;

public interface IAdyenMapper
{
    AdyenTerminalData MapToTerminalData(PaymentResponse paymentResponse);

    AdyenDailyReport MapToDailyReport(ReconciliationResponse recResponse);
}
