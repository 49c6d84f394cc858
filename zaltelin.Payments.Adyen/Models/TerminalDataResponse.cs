/*
 * The terminal's response to a request: a result enum, an optional error condition and a flat set
 * of additional response values. ErrorCondition is nullable and paired with
 * ErrorConditionSpecified. Both AdyenTerminalData and AdyenDailyReport use this type.
 */
using zaltelin.Payments.Adyen.Enums;

namespace zaltelin.Payments.Adyen.Models;

public class TerminalDataResponse
{
    public PaymentAdditionalResponse AdditionalResponse;
    /// <summary>
    /// Non-nullable, so a response built without setting Result holds the enum's zero value.
    /// </summary>
    public AdyenResultType Result;
    public AdyenErrorConditionType? ErrorCondition;
    public bool? ErrorConditionSpecified;

    /// <summary>
    /// Every value here is a string, including amounts, dates, expiry month and year, and the
    /// battery level. Callers must parse and check them themselves.
    /// </summary>
    public class PaymentAdditionalResponse
    {
        public string AID;
        public string AcquirerResponseCode;
        public string ApplicationLabel;
        public string ApplicationPreferredName;
        public string BackendGiftcardIndicator;
        public string BatteryLevel;
        public string CardBin;
        public string CardHolderName;
        public string CardHolderVerificationMethodResults;
        public string CardIssueNumber;
        public string CardIssuerCountryId;
        public string CardScheme;
        public string CardSummary;
        public string CardType;
        public string ExpiryMonth;
        public string ExpiryYear;
        public string GiftcardIndicator;
        public string Date;
        public string MerchantReference;
        public string MID;
        public string NetworkTxReference;
        public string Offline;
        public string PaymentMethod;
        public string PaymentMethodVariant;
        public string PosAmountCashbackValue;
        public string PosAmountGratuityValue;
        public string PosAuthAmountCurrency;
        /// <summary>
        /// This amount is text; parse it with an explicit culture so the decimal separator is read
        /// the same way on every machine.
        /// </summary>
        public string PosAuthAmountValue;
        public string PosEntryMode;
        public string PosOriginalAmountValue;
        public string OriginalAmountCurrency;
        public string OriginalAmountValue;
        public string PspReference;
        public string CustomerCountry;
        public string StartMonth;
        public string StartYera;
        public string Tc;
        public string Tid;
        public string TransactionLanguage;
        public string TransactionReferenceNumber;
        public string TransactionType;
        public string Txdate;
        public string Txtime;
        public string AuthCode;
    }
}
