/*
 * Payment result of a terminal transaction: the instrument used, the amounts answered, optional
 * instalment and currency-conversion details, a captured signature, acquirer data and several
 * flags. Each nested class gives one part its own shape. Optional numbers are nullable, so null
 * marks an absent value rather than zero. Most of them also have a ...Specified flag beside them,
 * which must be set separately.
 */
using zaltelin.Payments.Adyen.Enums;

namespace zaltelin.Payments.Adyen.Models.TerminalDataModels;

public class AdyenPaymentResult
{
    public AdyenPaymentInstrumentData PaymentInstrumentData;
    public PaymentAmountsResp AmountsResp;
    public PaymentInstalment Instalment;
    public List<PaymentCurrencyConversion> CurrencyConversion;
    public PaymentCapturedSignature CapturedSignature;
    public string ProtectedSignature;
    public AdyenPaymentAcquirerData PaymentAcquirerData;
    public AdyenPaymentType PaymentType;
    public bool? MerchantOverrideFlag;
    public string CustomerLanguage;
    public bool? OnlineFlag;
    /// <summary>
    /// This is a list, so one payment can report more than one authentication method; it is null
    /// until assigned.
    /// </summary>
    public List<AdyenAuthenticationMethodType> AuthenticationMethod;
    public string ValidityDate;

    /// <summary>
    /// Slots for card, check and mobile data and a stored-value account, plus PaymentInstrumentType
    /// naming the kind of instrument. No code here ties the type to which slot is filled.
    /// </summary>
    public class AdyenPaymentInstrumentData
    {
        public TerminalCardData CardData;

        public TerminalCheckData CheckData;

        public TerminalMobileData MobileData;

        public AdyenPaymentInstrumentType PaymentInstrumentType;

        public PayemntStoredValueAccountID StoredValueAccountID;
        public string ProtectedCardData;
    }

    /// <summary>
    /// The answered amounts, all in Currency. Every optional amount except AuthorizedAmount has a
    /// ...Specified flag next to it.
    /// </summary>
    public class PaymentAmountsResp
    {
        public string Currency;
        public decimal? AuthorizedAmount;
        public decimal? TotalRebatesAmount;
        public bool? TotalRebatesAmountSpecified;
        public decimal? TotalFeesAmount;
        public bool? TotalFeesAmountSpecified;
        public decimal? CashBackAmount;
        public bool? CashBackAmountSpecified;
        public decimal? TipAmount;
        public bool? TipAmountSpecified;
    }

    public class PaymentInstalment
    {
        public string InstalmentType;
        public int? SequenceNumber;
        public string PlanID;
        public int? Period;
        /// <summary>
        /// PeriodUnit is a non-nullable enum, so it holds the enum's zero value until set; read it
        /// together with PeriodUnitSpecified.
        /// </summary>
        public AdyenPeriodUnitType PeriodUnit;
        public bool? PeriodUnitSpecified;
        public string FirstPaymentDate;
        public int? TotalNbOfPayments;
        public decimal? CumulativeAmount;
        public bool? CumulativeAmountSpecified;
        public decimal? FirstAmount;
        public bool? FirstAmountSpecified;
        public decimal? Charges;
        public bool? ChargesSpecified;
    }

    /// <summary>
    /// One currency conversion. ConvertedAmount nests its own Currency and Value pair, while
    /// Commission, Rate and Markup are nullable numbers, each with a flag.
    /// </summary>
    public class PaymentCurrencyConversion
    {
        public PaymentAmount ConvertedAmount;
        public decimal? Commission;
        public bool? CommissionSpecified;
        public string Declaration;
        public bool? CustomerApprovedFlag;
        public decimal? Rate;
        public bool? RateSpecified;
        public decimal? Markup;
        public bool? MarkupSpecified;

        public class PaymentAmount
        {
            public string Currency;
            public decimal? Value;
        }
    }

    /// <summary>
    /// The signature is a list of points inside AreaSize. All coordinates are strings, so parse
    /// them before doing any arithmetic.
    /// </summary>
    public class PaymentCapturedSignature
    {
        public TerminalAreaSize AreaSize;
        public List<PayemntSignaturePoint> SignaturePoint;
    }

    public class AdyenPaymentAcquirerData
    {
        public TerminalTransactionIdentification AcquirerTransactionID;

        public string ApprovalCode;
        public string AcquirerID;
        public string MerchantID;
        public string AcquirerPOIID;
    }
}
