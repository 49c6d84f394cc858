/*
 * Enumerates cardholder authentication methods, from bypass and manual checks through offline and
 * online PIN to signature capture, with UnknownMethod as the fallback.
 */
using System.Runtime.Serialization;

namespace zaltelin.Payments.Adyen.Enums;

public enum AdyenAuthenticationMethodType
{
    /// <summary>
    /// Each EnumMember value equals its member name, so the serialized text stays the same if a
    /// member is renamed, for serializers that read EnumMember.
    /// </summary>
    [EnumMember(Value = "Bypass")]
    Bypass,

    [EnumMember(Value = "ManualVerification")]
    ManualVerification,

    [EnumMember(Value = "MerchantAuthentication")]
    MerchantAuthentication,

    [EnumMember(Value = "OfflinePIN")]
    OfflinePIN,

    [EnumMember(Value = "OnLinePIN")]
    OnLinePIN,

    [EnumMember(Value = "PaperSignature")]
    PaperSignature,

    [EnumMember(Value = "SecuredChannel")]
    SecuredChannel,

    [EnumMember(Value = "SecureCertificate")]
    SecureCertificate,

    [EnumMember(Value = "SecureNoCertificate")]
    SecureNoCertificate,

    [EnumMember(Value = "SignatureCapture")]
    SignatureCapture,

    [EnumMember(Value = "UnknownMethod")]
    UnknownMethod
}
