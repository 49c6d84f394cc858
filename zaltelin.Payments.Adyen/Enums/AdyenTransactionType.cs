/*
 * Lists transaction kinds: debits and credits with their reversals, reservation stages, cash
 * advance, issuer instalments, declined and failed outcomes, and loyalty award, redemption and
 * rebate entries with their reversals. Each member's EnumMember value equals its name, so the
 * serialized text does not depend on the member identifier for serializers that read EnumMember.
 */
using System.Runtime.Serialization;

namespace zaltelin.Payments.Adyen.Enums;

public enum AdyenTransactionType
{
    [EnumMember(Value = "Debit")]
    Debit,

    [EnumMember(Value = "Credit")]
    Credit,

    [EnumMember(Value = "ReverseDebit")]
    ReverseDebit,

    [EnumMember(Value = "ReverseCredit")]
    ReverseCredit,

    [EnumMember(Value = "OneTimeReservation")]
    OneTimeReservation,

    /// <summary>
    /// Its serialized text is exactly CompletedDeffered, letter for letter, so any value matched
    /// against it must use that spelling.
    /// </summary>
    [EnumMember(Value = "CompletedDeffered")]
    CompletedDeffered,

    [EnumMember(Value = "FirstReservation")]
    FirstReservation,

    [EnumMember(Value = "UpdateReservation")]
    UpdateReservation,

    [EnumMember(Value = "CompletedReservation")]
    CompletedReservation,

    [EnumMember(Value = "CashAdvance")]
    CashAdvance,

    [EnumMember(Value = "IssuerInstalment")]
    IssuerInstalment,

    [EnumMember(Value = "Declined")]
    Declined,

    [EnumMember(Value = "Failed")]
    Failed,

    [EnumMember(Value = "Award")]
    Award,

    [EnumMember(Value = "ReverseAward")]
    ReverseAward,

    [EnumMember(Value = "Redemption")]
    Redemption,

    [EnumMember(Value = "ReverseRedemption")]
    ReverseRedemption,

    [EnumMember(Value = "Rebate")]
    Rebate,

    [EnumMember(Value = "ReverseRebate")]
    ReverseRebate
}
