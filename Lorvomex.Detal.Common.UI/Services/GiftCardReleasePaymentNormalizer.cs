/*
 * Trims combined payments so their total never exceeds the amount to pay. It takes card payments
 * first, then additional payments, then cash, and caps each at what is still owed. Gift-card
 * payments and payments of zero or below are left out. For example, paying 100 with Card 60, Cash
 * 50 and GiftCard 20 gives Card 60 and Cash 40.
 */
using Lorvomex.Detal.Common.Business.Data;
using Lorvomex.Detal.Server.Shared.WellKnown;

using System;
using System.Collections.Generic;
using System.Linq;

namespace Lorvomex.Detal.Common.UI.Services;
public static class GiftCardReleasePaymentNormalizer
{
    public static List<CombinedPaymentDto> Normalize(decimal valueToPay, IEnumerable<CombinedPaymentDto> payments)
    {
        // A null list gives an empty result instead of throwing.
        if (payments == null)
            return new List<CombinedPaymentDto>();

        var remainingValue = valueToPay;

        var normalizedPayments = new List<CombinedPaymentDto>();

        // The return exits only this type's loop. Later types then stop at once as well, because
        // the remaining value stays at zero or below.
        void AddPaymentsOfType(AppEnums.PaymentType paymentType)
        {
            foreach (var payment in payments.Where(x => x.PaymentType == paymentType))
            {
                if (remainingValue <= 0)
                    return;

                // The value is capped at what is still owed. For example, Cash 50 with 40
                // remaining adds 40.
                var paymentValue = Math.Min(remainingValue, payment.PaymentValue);

                if (paymentValue <= 0)
                    continue;

                normalizedPayments.Add(new CombinedPaymentDto(payment.PaymentType, paymentValue)
                {
                    AdditionalPaymentMethodId = payment.AdditionalPaymentMethodId,
                    GiftCardReleaseId = payment.GiftCardReleaseId
                });

                remainingValue -= paymentValue;
            }
        }

        // This call order sets the priority. Changing it changes which payment types are cut
        // short.
        AddPaymentsOfType(AppEnums.PaymentType.Card);
        AddPaymentsOfType(AppEnums.PaymentType.AdditionalPayment);
        AddPaymentsOfType(AppEnums.PaymentType.Cash);

        return normalizedPayments;
    }
}
