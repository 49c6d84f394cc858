/*
 * Check details of a payment: bank, account and check numbers, nested track data shaped like
 * CardTrackData, the check type code and the country.
 */
using zaltelin.Payments.Adyen.Enums;

namespace zaltelin.Payments.Adyen.Models.TerminalDataModels;

public class TerminalCheckData
{
    public string BankID;
    public string AccountNumber;
    public string CheckNumber;
    public CheckTrackData TrackData;
    public string CheckCardNumber;
    public AdyenCheckTypeCodeType TypeCode;
    public string Country;

    public class CheckTrackData
    {
        public int? TrackNumb;
        public AdyenTrackFormatType TrackFormat;
        public string TrackValue;
    }
}
