/*
 * Names six track formats: ISO, two JIS variants, AAMVA, CMC7 and E13B.
 */
namespace zaltelin.Payments.Adyen.Enums;

public enum AdyenTrackFormatType
{
    ISO,
    JISI,
    JISII,
    AAMVA,
    CMC7,
    E13B
}
