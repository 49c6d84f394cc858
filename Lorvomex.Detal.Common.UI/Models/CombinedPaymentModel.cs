/*
 * Immutable pairing of a payment type and amount, with an optional additional-payment method and
 * gift-card release id settable only at initialization.
 */
using Lorvomex.Detal.Common.Application.Models;
using System;

namespace Lorvomex.Detal.Common.UI.Models;

internal class CombinedPaymentModel
{
    public enum CombinedPaymentType
    {
        None = -1,
        Card = 0,
        Cash = 1,
        AdditionalPayment = 2,
        GiftCard = 3
    }

    public CombinedPaymentModel(CombinedPaymentType type, decimal value)
    {
        Type = type;
        Value = value;
    }

    public CombinedPaymentType Type { get; }

    public AdditionalPaymentMethod AdditionalPayment { get; init; }

    public int? GiftCardReleaseId { get; init; }

    public decimal Value { get; }

    public override string ToString()
    {
        // Value is printed with two decimals in the current culture's number format, for example
        // 12.5 as 12.50.
        return $"Płatność [{Type}] na kwotę [{Value:n2}] zł";
    }
}
