/*
 * Shape of the sale data block in an Adyen terminal response, built entirely from public fields
 * and nested classes with no logic. Reference members have no initializers, so lists,
 * dictionaries, arrays and nested objects are null until filled. Some enum values have a Specified
 * flag beside them. A non-nullable enum always holds some value, so the flag is what tells a set
 * value from the default.
 */
using zaltelin.Payments.Adyen.Enums;

namespace zaltelin.Payments.Adyen.Models.TerminalDataModels;

/// <summary>
/// Dane sprzedaży (SaleData) z odpowiedzi terminala Adyen
/// </summary>
public class TerminalSaleData
{
    public TerminalTransactionIdentification SaleTransactionID;
    public AdyenSaleTerminalData SaleTerminalData;
    public List<TerminalSponsoredMerchant> SponsoredMerchant;
    public TerminalSaleToAcquirerData SaleToAcquirerData;
    public TerminalSaleToIssuerData SaleToIssuerData;
    public string SaleToPOIData;
    public string OperatorID;
    public string OperatorLanguage;
    public string ShiftNumber;
    public string SaleReferenceID;
    public AdyenTokenRequestedType TokenRequestedType;
    /// <summary>
    /// Nullable here, while TerminalEnvironmentSpecified below is a plain bool, so this flag has a
    /// third, unset state.
    /// </summary>
    public bool? TokenRequestedTypeSpecified;
    public string CustomerOrderID;
    public List<AdyenCustomerOrderReqType> CustomerOrderReq;

    /// <summary>
    /// Adds nothing to the top-level TerminalTransactionIdentification. The namespace-qualified
    /// base name is needed because, inside TerminalSaleData, the nested name hides the outer class.
    /// </summary>
    public class TerminalTransactionIdentification : TerminalDataModels.TerminalTransactionIdentification { }

    public class AdyenSaleTerminalData
    {
        public string SaleCapabilities;
        public AdyenTerminalEnvironmentType TerminalEnvironment;
        public bool TerminalEnvironmentSpecified;
        public string TotalsGroupID;
        public TerminalSaleProfile SaleProfile;
    }

    public class TerminalSaleProfile
    {
        public string[] ServiceProfiles;
        public AdyenGenericProfileType GenericProfile;
    }

    public class TerminalSponsoredMerchant
    {
        public string MerchantName;
        public string MerchantAddress;
        public string MerchantCountry;
        public string MerchantCategoryCode;
        public string RegistrationID;
    }

    public class TerminalSaleToAcquirerData
    {
        /// <summary>
        /// Metadata and AdditionalData are string-to-string maps with no initializer, so reading
        /// their keys needs a null check first.
        /// </summary>
        public Dictionary<string, string> Metadata;
        public string ShopperEmail;
        public string ShopperReference;
        public string RecurringProcessingModel;
        public string RecurringContract;
        public string ShopperStatement;
        public string RecurringDetailName;
        public string RecurringTokenService;
        public string Store;
        public string Ssc;
        public string MerchantAccount;
        public string Currency;
        public string TenderOption;
        public string AuthorisationType;
        public Dictionary<string, string> AdditionalData;
        public TerminalApplicationInfo ApplicationInfo;
    }

    public class TerminalApplicationInfo
    {
        /// <summary>
        /// CommonField holds only a name and a version and is reused for the library, payment
        /// source and merchant application entries.
        /// </summary>
        public CommonField AdyenLibrary;
        public CommonField AdyenPaymentSource;
        public ExternalPlatform TerminalExternalPlatform;
        public CommonField MerchantApplication;
        public MerchantDevice AdyenMerchantDevice;
        public ShopperInteractionDevice AdyenShopperInteractionDevice;

        public class CommonField
        {
            public string Name;
            public string Version;
        }

        public class ExternalPlatform
        {
            public string Name;
            public string Version;
            public string Integrator;
        }

        public class MerchantDevice
        {
            public string Os;
            public string OsVersion;
            public string Reference;
        }

        public class ShopperInteractionDevice
        {
            public string Locale;
            public string Os;
            public string OsVersion;
        }
    }

    public class TerminalSaleToIssuerData
    {
        public string StatementReference;
    }
}
