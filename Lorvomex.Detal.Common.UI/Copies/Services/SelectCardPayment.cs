/*
 * Builds combined payment entries for an amount to pay, optionally without gift card payments.
 * CardPaymentRealized hands terminal payment details to a handler that returns a bool.
 */
using zaltelin.Fiscalization.Abstractions.Models;
using Lorvomex.Detal.Common.Business.Data;

namespace Lorvomex.Detal.Common.UI.Services;

public delegate Task<bool> CardPaymentRealized(TerminalPaymentDetails terminalPaymentDetails);

public interface ICombinedPaymentService
{
    public Task<List<CombinedPaymentDto>> GetCombinedPayments(decimal valueToPay, bool disallowGiftCardPayments = false);
    event CardPaymentRealized CardPaymentRealized;
}
