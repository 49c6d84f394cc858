/*
 * Lists identification kinds: PAN, ISO track 2, barcode, account number and phone number.
 */
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace zaltelin.Payments.Adyen.Enums;

/// <summary>
/// System.Text.Json writes member names through this converter. The EnumMember values match those
/// names exactly.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum AdyenIdentificationType
{
    [EnumMember(Value = "PAN")]
    PAN,

    [EnumMember(Value = "ISOTrack2")]
    ISOTrack2,

    [EnumMember(Value = "BarCode")]
    BarCode,

    [EnumMember(Value = "AccountNumber")]
    AccountNumber,

    [EnumMember(Value = "PhoneNumber")]
    PhoneNumber
}
