/*
 * Lists payment kinds, from normal sales and refunds to reservations, instalments and paid-out
 * entries. Normal is the default zero value.
 */
using System.Text.Json.Serialization;

namespace zaltelin.Payments.Adyen.Enums;

/// <summary>
/// The converter makes System.Text.Json read and write these values as member-name strings.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum AdyenPaymentType
{
    Normal,
    Refund,
    OneTimeReservation,
    FirstReservation,
    UpdateReservation,
    Completion,
    CashAdvance,
    CashDeposit,
    Recurring,
    Instalment,
    IssuerInstalment,
    PaidOut
}
