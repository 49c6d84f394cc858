/*
 * Mutable request describing a receipt to issue, answered with an IResult wrapping
 * IssueReceiptCommandResponse. Besides totals, payments and positions, it carries the fiscal
 * number, an optional printer number and a card number. The buyer may be identified by Id, Nip or
 * Pesel.
 */
using Lorvomex.Detal.Server.Shared.Interfaces;
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Server.Application.Features.Sales.Commands;

public class IssueReceiptCommand : IRequest<IResult<IssueReceiptCommandResponse>>
{
    public Guid Guid { get; set; }
    public DateTime IssueDateUtc { get; set; }
    public Contractor? Buyer { get; set; }
    public int FiscalNumber { get; set; }
    /// <summary>
    /// Nullable, unlike the printer number in FiscalizeInvoiceCommand, so a receipt may be sent
    /// without one.
    /// </summary>
    public string? FiscalPrinterNumber { get; set; }
    public string? ClientCardNumber { get; set; }
    public LorvomexEnums.SalePriceType PriceType { get; set; }
    public decimal ValueNet { get; set; }
    public decimal ValueGross { get; set; }
    public decimal ValueVat { get; set; }
    /// <summary>
    /// Neither list is initialized, so both are null until set.
    /// </summary>
    public IReadOnlyList<Payment> Payments { get; set; }
    public IReadOnlyList<Position> Positions { get; set; }

    public IssueReceiptCommand()
    {
    }

    public class Payment
    {
        public AppEnums.PaymentType PaymentType { get; set; }
        public decimal PaymentValue { get; set; }
        public int? AdditionalPaymentMethodId { get; set; }
        public int? GiftCardReleaseId { get; set; }
    }

    public class Position
    {
        public Guid Guid { get; set; }
        public int No { get; set; }
        public int ProductId { get; set; }
        public int VatRateId { get; set; }
        public decimal UserQuantity { get; set; }
        public string UserUnit { get; set; } = null!;
        public decimal PriceGross { get; set; }
        public decimal ValueNet { get; set; }
        public decimal ValueGross { get; set; }
        public decimal ValueVat { get; set; }
    }

    /// <summary>
    /// Implementing IHasNip and IHasPesel lets code written against those interfaces read this
    /// buyer's Nip and Pesel. Unlike the invoice Contractor, Id is nullable here, so a buyer can be
    /// given without it.
    /// </summary>
    public class Contractor : IHasNip, IHasPesel
    {
        public int? Id { get; set; }
        public string? Nip { get; set; }
        public string? Pesel { get; set; }
    }
}
