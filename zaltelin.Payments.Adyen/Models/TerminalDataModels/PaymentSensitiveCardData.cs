/*
 * Card data in clear form: a list of track data, plus the PAN, sequence number and expiry date as
 * strings.
 */
using zaltelin.Payments.Adyen.Enums;

namespace zaltelin.Payments.Adyen.Models.TerminalDataModels;

public class PaymentSensitiveCardData
{
    public List<CardTrackData> TrackData;
    public string PAN;
    public string CardSeqNumb;
    public string ExpiryDate;
}
