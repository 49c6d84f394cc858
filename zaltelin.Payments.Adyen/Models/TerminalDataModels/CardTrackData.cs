/*
 * One card track: its number, its format enum and the raw track text.
 */
using zaltelin.Payments.Adyen.Enums;

namespace zaltelin.Payments.Adyen.Models.TerminalDataModels;

public class CardTrackData
{
    public int? TrackNumb;
    public AdyenTrackFormatType TrackFormat;
    public string TrackValue;
}
