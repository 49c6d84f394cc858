/*
 * Lists card and data entry modes. The attribute makes System.Text.Json read and write them as
 * member-name strings.
 */
using System.Text.Json.Serialization;

namespace zaltelin.Payments.Adyen.Enums;

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum AdyenEntryModeType
{
    RFID,
    Keyed,
    Manual,
    File,
    Scanned,
    MagStripe,
    ICC,
    SynchronousICC,
    Tapped,
    Contactless,
    Mobile,
}
