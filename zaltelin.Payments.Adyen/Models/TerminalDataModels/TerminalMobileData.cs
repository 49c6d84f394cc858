/*
 * Mobile payer details: country and network codes, a masked MSISDN, and sensitive identifiers in a
 * nested class.
 */
namespace zaltelin.Payments.Adyen.Models.TerminalDataModels;

public class TerminalMobileData
{
    public string MobileCountryCode;
    public MobileGeolocation Geolocation;
    public PaymentSensitiveMobileData SensitiveMobileData;
    public string MobileNetworkCode;
    public string MaskedMSISDN;

    /// <summary>
    /// A location given as geographic or UTM coordinates, each in its own nested class; every
    /// coordinate value is a string.
    /// </summary>
    public class MobileGeolocation
    {
        public MobileGeographicCoordinates GeographicCoordinates;
        public MobileUTMCoordinates UTMCoordinates;
    }

    public class PaymentSensitiveMobileData
    {
        public string MSISDN;
        public string IMSI;
        public string IMEI;
    }

    public class MobileGeographicCoordinates
    {
        public string Latitude;
        public string Longitude;
    }

    public class MobileUTMCoordinates
    {
        public string UTMZone;
        public string UTMEastward;
        public string UTMNorthward;
    }
}
