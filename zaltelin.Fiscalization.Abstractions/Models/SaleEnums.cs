namespace zaltelin.Fiscalization.Abstractions.Models
{
    // Typy wymieniane z klientem przez IFiscalPrinterService (importującym tylko .Interfaces i .Models).
    /// <summary>Litera stawki PTU w drukarce.</summary>
    public enum PTU { A, B, C, D, E, F, G }

    /// <summary>Forma płatności; wartości to kody typu płatności protokołu Posnet (pole ty).</summary>
    public enum PaymentMethod
    {
        /// <summary>
        /// The values must match the protocol codes. 1 and 8 have no name.
        /// </summary>
        Cash = 0,
        Card = 2,
        Cheque = 3,
        Voucher = 4,
        Credit = 5,
        Other = 6,
        Ppd = 7,
        BankTransfer = 9,
        EWalletTransfer = 10,
        Demand = 11,
        ExternalSettlement = 12,
        Coupon = 13,
        Barter = 14,
    }

    /// <summary>
    /// Discount is 0, so a ReceiptDiscountMarkup with Type left unset acts as a discount.
    /// </summary>
    public enum DiscountType { Discount, Markup }

    public enum MechanismStatus { Ok, PaperOut, PrintingMechanismError, PrinterCoverOpen }
}
