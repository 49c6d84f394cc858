/*
 * Receipt payment that adds optional links to an additional payment method and a gift card release
 * to the fiscal payment.
 */
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Common.Business.Receipt;

public record ReceiptPayment(AppEnums.PaymentType PaymentType, decimal PaymentValue) :
    ReceiptFiscalPayment(PaymentType, PaymentValue)
{
    public int? AdditionalPaymentMethodId { get; init; }
    public int? GiftCardReleaseId { get; init; }

    public override string ToString()
    {
        // Polish-language description with the amount in "n2" format, for example 12.5 shown as
        // 12.50.
        return $"Płatność [{PaymentType}] na kwotę [{PaymentValue:n2}] zł";
    }
}
