/*
 * Receipt and invoice models, plus the small value types they use: VAT rate markers, year-month
 * pairs, tax identifiers, discounts or markups, sale lines and payments. Totals flow upward.
 * ReceiptLine.Value rounds price times quantity to two decimals and adds the result of the line's
 * own ReceiptDiscountMarkup.Apply, and Receipt and Invoice then sum those line values in
 * CalculateValueToPay. The receipt-wide DiscountMarkup and the returnable packages are not part of
 * that sum; packages have their own total built from stored values. Collections on Receipt and
 * Invoice start empty rather than null.
 */
using zaltelin.Fiscalization.Abstractions.Enums;
using zaltelin.Fiscalization.Abstractions.Interfaces;

namespace zaltelin.Fiscalization.Abstractions.Models
{
    /// <summary>Stawka VAT w procentach; 100 = zwolniona (ZW), 101 = stawka nieużywana.</summary>
    public record VatRate(decimal Value)
    {
        /// <summary>
        /// As a record, VatRate compares by Value, so new VatRate(100m) equals ZW and new
        /// VatRate(101m) equals NotUsed.
        /// </summary>
        public static readonly VatRate ZW = new(100m);
        public static readonly VatRate NotUsed = new(101m);
    }

    public class YearMonth
    {
        /// <summary>
        /// The parameterless form leaves Year and Month at 0. No constructor checks that Month lies
        /// between 1 and 12.
        /// </summary>
        public YearMonth() { }
        public YearMonth(int year, int month) { Year = year; Month = month; }
        public int Year { get; set; }
        public int Month { get; set; }
    }

    /// <summary>
    /// The value is stored as given and can only be read afterwards. No format or checksum test is
    /// made.
    /// </summary>
    public class NipIdentifier(string value) : IIdentifier
    {
        public string Value { get; } = value;
    }

    /// <summary>
    /// Same shape as NipIdentifier: the value is fixed at construction and is not checked.
    /// </summary>
    public class PeselIdentifier(string value) : IIdentifier
    {
        public string Value { get; } = value;
    }

    public class ReceiptDiscountMarkup
    {
        public DiscountType Type { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// When both amounts are set, ValueAmount wins and Apply ignores PercentAmount.
        /// </summary>
        public decimal? PercentAmount { get; set; }
        public decimal? ValueAmount { get; set; }

        /// <summary>
        /// Sets only ValueAmount, so PercentAmount stays null and Apply uses the fixed amount.
        /// </summary>
        public static ReceiptDiscountMarkup CreateByValue(DiscountType type, string name, decimal value) => new() { Type = type, Name = name, ValueAmount = value };

        /// <summary>Kwota rabatu (ujemna) lub narzutu (dodatnia) od wartości <paramref name="value"/>.</summary>
        internal decimal Apply(decimal value)
        {
            // A percentage result is rounded with the default midpoint rule, to even, unlike the
            // away-from-zero rounding in ReceiptLine.Value. For example, 2.50 at 5% gives 0.125,
            // which rounds to 0.12. With neither amount set, the result is 0.
            var amount = ValueAmount ?? Math.Round(value * PercentAmount.GetValueOrDefault() / 100m, 2);
            // Type alone sets the sign. Markup returns the amount as is, any other type negates
            // it, and the sign of ValueAmount itself is not checked.
            return Type == DiscountType.Markup ? amount : -amount;
        }
    }

    public class ReceiptLine(string productName, decimal productQuantity, decimal priceGross, PTU vatRate)
    {
        public string ProductName { get; set; } = productName;
        public decimal ProductQuantity { get; set; } = productQuantity;
        public decimal PriceGross { get; set; } = priceGross;
        public PTU VatRate { get; set; } = vatRate;
        /// <summary>
        /// Value does not read Storno, so a line counts toward the totals whether or not Storno is
        /// set.
        /// </summary>
        public StornoType? Storno { get; set; }
        public string ProductDescription { get; set; }
        public string UnitOfMeasure { get; set; }
        public ReceiptDiscountMarkup DiscountMarkup { get; set; }

        internal decimal Value
        {
            get
            {
                // Example: PriceGross 1.99 and quantity 3 give 5.97. With a 10% discount, Apply
                // returns -0.60 (0.597 rounded), so Value is 5.37. Without a DiscountMarkup, the
                // added part is 0.
                var value = Math.Round(PriceGross * ProductQuantity, 2, MidpointRounding.AwayFromZero);
                return value + (DiscountMarkup?.Apply(value) ?? 0m);
            }
        }
    }

    public class ReceiptPaymentMethod(PaymentMethod paymentMethod, decimal paymentValue)
    {
        public PaymentMethod PaymentMethod { get; set; } = paymentMethod;
        public decimal PaymentValue { get; set; } = paymentValue;
        /// <summary>
        /// Not set by the constructor, so it stays null unless assigned.
        /// </summary>
        public string PaymentMethodName { get; set; }
    }

    public class ReturnablePackageLine
    {
        public string PackageName { get; set; }
        public decimal Price { get; set; }
        public decimal Quantity { get; set; }
        /// <summary>
        /// Stored, not computed from Price and Quantity. CalculateReturnablePackageValueToPay sums
        /// this member as given.
        /// </summary>
        public decimal Value { get; set; }
    }

    public class QrCode
    {
        public int SingleBarcodePointLength { get; set; }
        public int ErrorCorrelationLevel { get; set; }
        public bool Hex { get; set; }
        public string QrcodeData { get; set; }
    }

    public class FooterConfig
    {
        public Barcode2dPrinting Barcode2dPrinting { get; set; }
        public bool InformationLineRange { get; set; }
        public FooterEnd FooterEnd { get; set; }
        public string CashierName { get; set; }
        public string CashRegisterNumber { get; set; }
        /// <summary>
        /// Nullable, so it has an unset state besides true and false.
        /// </summary>
        public bool? CashierNameAndNumberRange { get; set; }
        public string SystemNumber { get; set; }
        public string BarcodeData { get; set; }
        public string InformationLine { get; set; }
    }

    public class Receipt
    {
        public TransactionType? TransactionType { get; set; }
        /// <summary>
        /// Initialized empty, so the totals of a new receipt are 0. Replacing a list with null
        /// makes the Sum calls throw.
        /// </summary>
        public List<ReceiptLine> Lines { get; set; } = new();
        public List<ReturnablePackageLine> ReturnablePackages { get; set; } = new();
        public List<ReceiptPaymentMethod> Payments { get; set; } = new();
        /// <summary>
        /// Applies to the receipt as a whole. No method here folds it into a total.
        /// </summary>
        public ReceiptDiscountMarkup DiscountMarkup { get; set; }
        public IIdentifier ContractorIdentifier { get; set; }
        public FooterConfig FooterConfig { get; set; }
        public QrCode QrCode { get; set; }
        public bool SplitPayment { get; set; }

        /// <summary>Suma wartości linii po rabatach/narzutach linii.</summary>
        public decimal CalculateValueToPay() => Lines.Sum(x => x.Value);

        public decimal CalculateReturnablePackageValueToPay() => ReturnablePackages.Sum(x => x.Value);
    }

    public class InvoiceContractor(string contractorName, IIdentifier identifier, string address)
    {
        public string ContractorName { get; set; } = contractorName;
        public IIdentifier Identifier { get; set; } = identifier;
        public string Address { get; set; } = address;
    }

    public class Invoice
    {
        public int AdditionalCopies { get; set; }
        public InvoiceContractor Contractor { get; set; }
        public string InvoiceNumber { get; set; }
        public string PaymentForm { get; set; }
        public List<string> NonfiscalDataList { get; set; } = new();
        public string KSeFNumber { get; set; }
        /// <summary>
        /// A DateTimeOffset, so the offset travels with the issue date. It is null when no date is
        /// given.
        /// </summary>
        public DateTimeOffset? KSeFIssueDate { get; set; }
        public bool SplitPayment { get; set; }
        public List<ReceiptLine> Lines { get; set; } = new();

        /// <summary>
        /// Same sum as Receipt.CalculateValueToPay: the rounded line values, each with its own
        /// discount or markup applied.
        /// </summary>
        public decimal CalculateValueToPay() => Lines.Sum(x => x.Value);
    }

    public class CountersStatus
    {
        public int LastReceiptNumber { get; set; }
        public string IdentificationNumber { get; set; }
    }

    /// <summary>Urządzenie drukujące (nazwane aliasem w ConnectionsInfoService klienta; bez używanych składowych).</summary>
    public class Device
    {
    }

    public class DeviceMainStatus
    {
        public DeviceStatus DeviceStatus { get; set; }
        public bool ChargerConnected { get; set; }
        public bool CommandQueueEmpty { get; set; }
        public bool PaperRunningOut { get; set; }
        public CommunicationInterfaceStatus CommunicationInterfaceStatus { get; set; }
    }
}
