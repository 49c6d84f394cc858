/*
 * Loyalty outcome of a payment: the identified account, the loyalty amount, the loyalty acquirer's
 * data, any rebates and the current balance. Each part has its own nested class, and rebates break
 * down further per sale item. CurrentBalance, like most optional numbers here, is nullable and has
 * a ...Specified flag beside it.
 */
using zaltelin.Payments.Adyen.Enums;

namespace zaltelin.Payments.Adyen.Models.TerminalDataModels;

public class PaymentLoyaltyResult
{
    public PaymentLoyaltyAccount LoyaltyAccount;
    public PaymentLoyaltyAmount LoyaltyAmount;
    public PaymentLoyaltyAcquirerData LoyaltyAcquirerData;
    public PaymentRebates Rebates;
    public decimal? CurrentBalance;
    public bool? CurrentBalanceSpecified;

    public class PaymentLoyaltyAccount
    {
        public LoyaltyAccountID LoyaltyAccountID;
        public string LoyaltyBrand;
    }

    /// <summary>
    /// Describes how the loyalty account was identified: entry modes as a list, the identification
    /// type, an optional support kind with its flag, and the identifier strings.
    /// </summary>
    public class LoyaltyAccountID
    {
        public List<AdyenEntryModeType> EntryMode;
        public AdyenIdentificationType IdentificationType;
        public AdyenIdentificationSupportType IdentificationSupport;
        public bool? IdentificationSupportSpecified;
        public string Value;
        public string LoyaltyID;
    }

    public class PaymentLoyaltyAmount
    {
        /// <summary>
        /// LoyaltyUnit is a non-nullable enum, so its zero value stands until set; read it together
        /// with Currency and Value.
        /// </summary>
        public AdyenLoyaltyUnitType LoyaltyUnit;
        public string Currency;
        public decimal? Value;
    }

    public class PaymentLoyaltyAcquirerData
    {
        public string ApprovalCode;
        public TerminalTransactionIdentification LoyaltyTransactionID;
        public string LoyaltyAcquirerID;
        public string HostReconciliationID;
    }

    public class PaymentRebates
    {
        public decimal? TotalRebate;
        public bool? TotalRebateSpecified;
        public string RebateLabel;
        public List<PaymentSaleItemRebate> SaleItemRebates;

        /// <summary>
        /// A rebate on one sale item, identified by ItemID, ProductCode or EanUpc. UnitOfMeasure,
        /// Quantity and ItemAmount each have a ...Specified flag.
        /// </summary>
        public class PaymentSaleItemRebate
        {
            public AdyenUnitOfMeasureType UnitOfMeasure;
            public bool? UnitOfMeasureSpecified;
            public decimal? Quantity;
            public bool? QuantitySpecified;
            public string RebateLabel;

            public int? ItemID;

            public string ProductCode;

            public string EanUpc;

            public decimal? ItemAmount;

            public bool? ItemAmountSpecified;
        }
    }
}
