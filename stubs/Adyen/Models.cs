// STAND-IN for the Adyen .NET library: the nexo Terminal API models that zaltelin.Payments.Adyen builds and reads (see Client.cs).
// Enum members follow the library (and zaltelin.Payments.Adyen's mirror enums, which are cast from these by value).
namespace Adyen.Model.ApplicationInformation
{
    public class CommonField { public string Name { get; set; } public string Version { get; set; } }
    public class MerchantDevice { public string Os { get; set; } public string OsVersion { get; set; } public string Reference { get; set; } }
    public class ExternalPlatform { public string Name { get; set; } public string Version { get; set; } public string Integrator { get; set; } }
    public class ShopperInteractionDevice { public string Locale { get; set; } public string Os { get; set; } public string OsVersion { get; set; } }
    public class ApplicationInfo
    {
        public CommonField AdyenLibrary { get; set; }
        public CommonField AdyenPaymentSource { get; set; }
        public ExternalPlatform ExternalPlatform { get; set; }
        public CommonField MerchantApplication { get; set; }
        public MerchantDevice MerchantDevice { get; set; }
        public ShopperInteractionDevice ShopperInteractionDevice { get; set; }
    }
}

namespace Adyen.Model.Terminal
{
    using Adyen.Model.ApplicationInformation;

    public class SaleToAcquirerData
    {
        public Dictionary<string, string> Metadata { get; set; }
        public string ShopperEmail { get; set; }
        public string ShopperReference { get; set; }
        public string RecurringProcessingModel { get; set; }
        public string RecurringContract { get; set; }
        public string ShopperStatement { get; set; }
        public string RecurringDetailName { get; set; }
        public string RecurringTokenService { get; set; }
        public string Store { get; set; }
        public string Ssc { get; set; }
        public string MerchantAccount { get; set; }
        public string Currency { get; set; }
        public ApplicationInfo ApplicationInfo { get; set; }
        public string TenderOption { get; set; }
        public string AuthorisationType { get; set; }
        public Dictionary<string, string> AdditionalData { get; set; }
    }
}

namespace Adyen.Model.TerminalApi.Message
{
    public class SaleToPOIRequest { public MessageHeader MessageHeader { get; set; } public object MessagePayload { get; set; } }
    public class SaleToPOIResponse { public MessageHeader MessageHeader { get; set; } public object MessagePayload { get; set; } }
}

namespace Adyen.Model.TerminalApi
{
    using Adyen.Model.Terminal;

    public enum MessageClassType { Service, Device, Event }
    /// <summary>
    /// Fewer members than the Adyen library's MessageCategoryType, which also has categories such
    /// as Display, Print and Reversal; any category missing here cannot be put in a header or read
    /// from a reply by this stub.
    /// </summary>
    public enum MessageCategoryType { Abort, CardAcquisition, Diagnosis, Login, Logout, Payment, Reconciliation, TransactionStatus }
    public enum MessageType { Request, Response }
    public enum ResultType { Success, Failure, Partial }
    public enum ErrorConditionType { Aborted, Busy, Cancel, DeviceOut, InsertedCard, InProgress, LoggedOut, MessageFormat, NotAllowed, NotFound, PaymentRestriction, Refusal, UnavailableDevice, UnavailableService, InvalidCard, UnreachableHost, WrongPIN }
    public enum PaymentType { Normal, Refund, OneTimeReservation, FirstReservation, UpdateReservation, Completion, CashAdvance, CashDeposit, Recurring, Instalment, IssuerInstalment, PaidOut }
    public enum DocumentQualifierType { SaleReceipt, CashierReceipt, CustomerReceipt, Document, Voucher, Journal }
    public enum ReconciliationType { SaleReconciliation, AcquirerSynchronisation, AcquirerReconciliation, PreviousReconciliation }
    public enum TerminalEnvironmentType { Attended, SemiAttended, Unattended }
    public enum GenericProfileType { Basic, Standard, Extended }
    public enum TokenRequestedType { Transaction, Customer }
    public enum CustomerOrderReqType { Open, Closed, Both }
    public enum EntryModeType { RFID, Keyed, Manual, File, Scanned, MagStripe, ICC, SynchronousICC, Tapped, Contactless, Mobile }
    public enum TrackFormatType { ISO, JISI, JISII, AAMVA, CMC7, E13B }
    public enum CheckTypeCodeType { Personal, Company }
    public enum StoredValueAccountType { GiftCard, PhoneCard, Other }
    public enum IdentificationType { PAN, ISOTrack2, BarCode, AccountNumber, PhoneNumber }
    public enum IdentificationSupportType { NoCard, LoyaltyCard, HybridCard, LinkedCard }
    public enum PaymentInstrumentType { Card, Check, Mobile, StoredValue, Cash }
    public enum PeriodUnitType { Daily, Weekly, Monthly, Annual }
    public enum LoyaltyUnitType { Point, Monetary }
    public enum UnitOfMeasureType { Case, Foot, UKGallon, USGallon, Gram, Inch, Kilogram, Pound, Meter, Centimetre, Litre, Centilitre, Ounce, Quart, Pint, Mile, Kilometre, Yard, Other }
    public enum ColorType { White, Black, Red, Green, Blue, Yellow, Magenta, Cyan }
    public enum CharacterWidthType { SingleWidth, DoubleWidth }
    public enum CharacterHeightType { SingleHeight, DoubleHeight, HalfHeight }
    public enum CharacterStyleType { Normal, Bold, Italic, Underlined }
    public enum AlignmentType { Left, Right, Centred, Justified }
    public enum OutputFormatType { MessageRef, Text, XHTML, BarCode }
    public enum BarcodeType { EAN8, EAN13, UPCA, Code25, Code128, PDF417, QRCode }
    public enum TransactionType { Debit, Credit, ReverseDebit, ReverseCredit, OneTimeReservation, CompletedDeffered, FirstReservation, UpdateReservation, CompletedReservation, CashAdvance, IssuerInstalment, Declined, Failed, Award, ReverseAward, Redemption, ReverseRedemption, Rebate, ReverseRebate }

    /// <summary>
    /// Unlike the Adyen library's MessageHeader, this one has no ProtocolVersion property, so a
    /// header serialised by this stub carries no protocol version.
    /// </summary>
    public class MessageHeader
    {
        public MessageClassType MessageClass { get; set; }
        public MessageCategoryType MessageCategory { get; set; }
        public MessageType MessageType { get; set; }
        public string ServiceID { get; set; }
        public string DeviceID { get; set; }
        public string SaleID { get; set; }
        public string POIID { get; set; }
    }

    public class MessageReference { public MessageCategoryType? MessageCategory { get; set; } public string ServiceID { get; set; } public string SaleID { get; set; } }
    public class TransactionIdentification { public string TransactionID { get; set; } public DateTime TimeStamp { get; set; } }
    public class Response
    {
        public ResultType Result { get; set; }
        public ErrorConditionType? ErrorCondition { get; set; }
        public bool? ErrorConditionSpecified { get; set; }
        public string AdditionalResponse { get; set; }
    }

    // Requests
    public class SaleSoftware { public string ManufacturerID { get; set; } public string ApplicationName { get; set; } public string SoftwareVersion { get; set; } public string CertificationCode { get; set; } }
    public class SaleProfile { public string[] ServiceProfiles { get; set; } public GenericProfileType GenericProfile { get; set; } }
    public class SaleTerminalData
    {
        public TerminalEnvironmentType TerminalEnvironment { get; set; }
        public bool TerminalEnvironmentSpecified { get; set; }
        public string SaleCapabilities { get; set; }
        public SaleProfile SaleProfile { get; set; }
        public string TotalsGroupID { get; set; }
    }
    public class SponsoredMerchant { public string MerchantName { get; set; } public string MerchantAddress { get; set; } public string MerchantCountry { get; set; } public string MerchantCategoryCode { get; set; } public string RegistrationID { get; set; } }
    public class SaleToIssuerData { public string StatementReference { get; set; } }
    public class SaleData
    {
        public string OperatorID { get; set; }
        public string OperatorLanguage { get; set; }
        public string ShiftNumber { get; set; }
        public TransactionIdentification SaleTransactionID { get; set; }
        public string SaleReferenceID { get; set; }
        public SaleTerminalData SaleTerminalData { get; set; }
        public TokenRequestedType TokenRequestedType { get; set; }
        public bool? TokenRequestedTypeSpecified { get; set; }
        public string CustomerOrderID { get; set; }
        public CustomerOrderReqType[] CustomerOrderReq { get; set; }
        public SponsoredMerchant[] SponsoredMerchant { get; set; }
        public string SaleToPOIData { get; set; }
        public SaleToAcquirerData SaleToAcquirerData { get; set; }
        public SaleToIssuerData SaleToIssuerData { get; set; }
    }
    /// <summary>
    /// Only the currency and the requested amount exist here, whereas the library's AmountsReq also
    /// has cash-back and tip amounts among others, so those cannot be set through this stub.
    /// </summary>
    public class AmountsReq { public string Currency { get; set; } public decimal? RequestedAmount { get; set; } }
    public class TransactionConditions { public string[] AllowedPaymentBrand { get; set; } }
    public class PaymentTransaction { public AmountsReq AmountsReq { get; set; } public TransactionConditions TransactionConditions { get; set; } }
    public class PaymentData { public PaymentType PaymentType { get; set; } }
    public class CardAcquisitionTransaction { public decimal? TotalAmount { get; set; } public PaymentType PaymentType { get; set; } }
    public class PaymentRequest { public SaleData SaleData { get; set; } public PaymentTransaction PaymentTransaction { get; set; } public PaymentData PaymentData { get; set; } }
    public class CardAcquisitionRequest { public SaleData SaleData { get; set; } public CardAcquisitionTransaction CardAcquisitionTransaction { get; set; } }
    public class AbortRequest { public MessageReference MessageReference { get; set; } public string AbortReason { get; set; } }
    public class TransactionStatusRequest { public MessageReference MessageReference { get; set; } public bool? ReceiptReprintFlag { get; set; } public DocumentQualifierType[] DocumentQualifier { get; set; } }
    public class ReconciliationRequest { public ReconciliationType ReconciliationType { get; set; } public string POIReconciliationID { get; set; } }
    public class DiagnosisRequest { public string POIID { get; set; } public bool HostDiagnosisFlag { get; set; } }
    public class LoginRequest
    {
        public DateTime DateTime { get; set; }
        public SaleSoftware SaleSoftware { get; set; }
        public SaleTerminalData SaleTerminalData { get; set; }
        public string OperatorLanguage { get; set; }
        public string OperatorID { get; set; }
    }
    /// <summary>
    /// Empty in this stub, unlike the Adyen library's LogoutRequest, which carries a
    /// MaintenanceAllowed flag.
    /// </summary>
    public class LogoutRequest { }

    // Responses
    public class LoginResponse { public Response Response { get; set; } }
    public class DiagnosisResponse { public Response Response { get; set; } }
    public class RepeatedResponseMessageBody { public object MessagePayload { get; set; } }
    public class RepeatedMessageResponse { public MessageHeader MessageHeader { get; set; } public RepeatedResponseMessageBody RepeatedResponseMessageBody { get; set; } }
    public class TransactionStatusResponse { public Response Response { get; set; } public RepeatedMessageResponse RepeatedMessageResponse { get; set; } }
    public class POIData { public TransactionIdentification POITransactionID { get; set; } public string POIReconciliationID { get; set; } }
    public class TrackData { public int? TrackNumb { get; set; } public TrackFormatType TrackFormat { get; set; } public string TrackValue { get; set; } }
    public class SensitiveCardData { public string PAN { get; set; } public string CardSeqNumb { get; set; } public string ExpiryDate { get; set; } public TrackData[] TrackData { get; set; } }
    public class CardData { public string ProtectedCardData { get; set; } public SensitiveCardData SensitiveCardData { get; set; } }
    public class CheckData
    {
        public string BankID { get; set; }
        public string AccountNumber { get; set; }
        public string CheckNumber { get; set; }
        public TrackData TrackData { get; set; }
        public string CheckCardNumber { get; set; }
        public CheckTypeCodeType TypeCode { get; set; }
        public string Country { get; set; }
    }
    public class GeographicCoordinates { public string Latitude { get; set; } public string Longitude { get; set; } }
    public class UTMCoordinates { public string UTMZone { get; set; } public string UTMEastward { get; set; } public string UTMNorthward { get; set; } }
    public class Geolocation { public GeographicCoordinates GeographicCoordinates { get; set; } public UTMCoordinates UTMCoordinates { get; set; } }
    public class MobileData { public string MobileCountryCode { get; set; } public string MobileNetworkCode { get; set; } public string MaskedMSISDN { get; set; } public Geolocation Geolocation { get; set; } }
    public class StoredValueAccountID
    {
        public StoredValueAccountType StoredValueAccountType { get; set; }
        public string StoredValueProvider { get; set; }
        public string OwnerName { get; set; }
        public string ExpiryDate { get; set; }
        public EntryModeType[] EntryMode { get; set; }
        public IdentificationType IdentificationType { get; set; }
        public string StoredValueID { get; set; }
    }
    public class PaymentInstrumentData
    {
        public PaymentInstrumentType PaymentInstrumentType { get; set; }
        public string ProtectedCardData { get; set; }
        public CardData CardData { get; set; }
        public CheckData CheckData { get; set; }
        public MobileData MobileData { get; set; }
        public StoredValueAccountID StoredValueAccountID { get; set; }
    }
    public class AmountsResp
    {
        public string Currency { get; set; }
        public decimal? AuthorizedAmount { get; set; }
        public decimal? TotalRebatesAmount { get; set; }
        public bool? TotalRebatesAmountSpecified { get; set; }
        public decimal? TotalFeesAmount { get; set; }
        public bool? TotalFeesAmountSpecified { get; set; }
        public decimal? CashBackAmount { get; set; }
        public bool? CashBackAmountSpecified { get; set; }
        public decimal? TipAmount { get; set; }
        public bool? TipAmountSpecified { get; set; }
    }
    public class Instalment
    {
        public string InstalmentType { get; set; }
        public int? SequenceNumber { get; set; }
        public string PlanID { get; set; }
        public int? Period { get; set; }
        public PeriodUnitType PeriodUnit { get; set; }
        public bool? PeriodUnitSpecified { get; set; }
        public string FirstPaymentDate { get; set; }
        public int? TotalNbOfPayments { get; set; }
        public decimal? CumulativeAmount { get; set; }
        public bool? CumulativeAmountSpecified { get; set; }
        public decimal? FirstAmount { get; set; }
        public bool? FirstAmountSpecified { get; set; }
        public decimal? Charges { get; set; }
        public bool? ChargesSpecified { get; set; }
    }
    public class PaymentResult { public PaymentInstrumentData PaymentInstrumentData { get; set; } public AmountsResp AmountsResp { get; set; } public Instalment Instalment { get; set; } }
    public class LoyaltyAccountID
    {
        public EntryModeType[] EntryMode { get; set; }
        public IdentificationType IdentificationType { get; set; }
        public IdentificationSupportType IdentificationSupport { get; set; }
        public bool? IdentificationSupportSpecified { get; set; }
        public string Value { get; set; }
        public string LoyaltyID { get; set; }
    }
    public class LoyaltyAccount { public LoyaltyAccountID LoyaltyAccountID { get; set; } }
    public class LoyaltyAmount { public LoyaltyUnitType LoyaltyUnit { get; set; } public string Currency { get; set; } public decimal? Value { get; set; } }
    public class LoyaltyAcquirerData { public string ApprovalCode { get; set; } public TransactionIdentification LoyaltyTransactionID { get; set; } public string LoyaltyAcquirerID { get; set; } public string HostReconciliationID { get; set; } }
    public class SaleItemRebate
    {
        public int? ItemID { get; set; }
        public string ProductCode { get; set; }
        public string EanUpc { get; set; }
        public UnitOfMeasureType UnitOfMeasure { get; set; }
        public bool? UnitOfMeasureSpecified { get; set; }
        public decimal? Quantity { get; set; }
        public bool? QuantitySpecified { get; set; }
        public decimal? ItemAmount { get; set; }
        public bool? ItemAmountSpecified { get; set; }
        public string RebateLabel { get; set; }
    }
    public class Rebates { public decimal? TotalRebate { get; set; } public bool? TotalRebateSpecified { get; set; } public string RebateLabel { get; set; } public SaleItemRebate[] SaleItemRebate { get; set; } }
    public class LoyaltyResult
    {
        public LoyaltyAccount LoyaltyAccount { get; set; }
        public decimal? CurrentBalance { get; set; }
        public bool? CurrentBalanceSpecified { get; set; }
        public LoyaltyAmount LoyaltyAmount { get; set; }
        public LoyaltyAcquirerData LoyaltyAcquirerData { get; set; }
        public Rebates Rebates { get; set; }
    }
    public class PredefinedContent { public string ReferenceID { get; set; } public string Language { get; set; } }
    public class OutputText
    {
        public string Text { get; set; }
        public int? CharacterSet { get; set; }
        public string Font { get; set; }
        public int? StartRow { get; set; }
        public int? StartColumn { get; set; }
        public ColorType Color { get; set; }
        public bool? ColorSpecified { get; set; }
        public CharacterWidthType CharacterWidth { get; set; }
        public bool? CharacterWidthSpecified { get; set; }
        public CharacterHeightType CharacterHeight { get; set; }
        public bool? CharacterHeightSpecified { get; set; }
        public CharacterStyleType CharacterStyle { get; set; }
        public bool? CharacterStyleSpecified { get; set; }
        public AlignmentType Alignment { get; set; }
        public bool? AlignmentSpecified { get; set; }
        public bool? EndOfLineFlag { get; set; }
    }
    public class OutputBarcode { public BarcodeType? BarcodeType { get; set; } public string BarcodeValue { get; set; } }
    public class OutputContent
    {
        public PredefinedContent PredefinedContent { get; set; }
        public OutputText[] OutputText { get; set; }
        public byte[] OutputXHTML { get; set; }
        public OutputBarcode OutputBarcode { get; set; }
        public OutputFormatType OutputFormat { get; set; }
    }
    public class PaymentReceipt { public DocumentQualifierType DocumentQualifier { get; set; } public OutputContent OutputContent { get; set; } }
    public class CustomerOrder
    {
        public string CustomerOrderID { get; set; }
        public bool? OpenOrderState { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public bool? EndDateSpecified { get; set; }
        public decimal? ForecastedAmount { get; set; }
        public decimal? CurrentAmount { get; set; }
        public string Currency { get; set; }
        public string AccessedBy { get; set; }
        public string AdditionalInformation { get; set; }
    }
    public class PaymentResponse
    {
        public Response Response { get; set; }
        public SaleData SaleData { get; set; }
        public POIData POIData { get; set; }
        public PaymentResult PaymentResult { get; set; }
        public LoyaltyResult[] LoyaltyResult { get; set; }
        public PaymentReceipt[] PaymentReceipt { get; set; }
        public CustomerOrder[] CustomerOrder { get; set; }
    }
    public class PaymentTotals { public TransactionType TransactionType { get; set; } public int TransactionCount { get; set; } public decimal TransactionAmount { get; set; } }
    public class LoyaltyTotals : PaymentTotals { }
    public class TransactionTotals
    {
        public PaymentInstrumentType PaymentInstrumentType { get; set; }
        public string AcquirerID { get; set; }
        public ErrorConditionType? ErrorCondition { get; set; }
        public bool? ErrorConditionSpecified { get; set; }
        public string HostReconciliationID { get; set; }
        public string CardBrand { get; set; }
        public string POIID { get; set; }
        public string SaleID { get; set; }
        public string OperatorID { get; set; }
        public string ShiftNumber { get; set; }
        public string TotalsGroupID { get; set; }
        public string PaymentCurrency { get; set; }
        public LoyaltyUnitType? LoyaltyUnit { get; set; }
        public string LoyaltyCurrency { get; set; }
        public PaymentTotals[] PaymentTotals { get; set; }
        public LoyaltyTotals[] LoyaltyTotals { get; set; }
    }
    public class ReconciliationResponse { public Response Response { get; set; } public ReconciliationType ReconciliationType { get; set; } public string POIReconciliationID { get; set; } public TransactionTotals[] TransactionTotals { get; set; } }
}
