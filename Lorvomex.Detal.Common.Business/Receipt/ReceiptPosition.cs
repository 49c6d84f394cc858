/*
 * A receipt line that keeps its gross value, discount amount and value after discount in step with
 * its price, quantity and discount percent. Setting Quantity, changing Price, toggling Discount or
 * changing the percent runs Recalculate. Recalculate recomputes these amounts and synchronously
 * publishes ReceiptPositionChangedEvent with the owning document. Initialize attaches that
 * document and Disown clears it, so events raised before attaching or after removal carry a null
 * document. The percent can be set only through ChangeDiscount or by turning Discount off.
 */
using MediatR;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.Business.Abstracts;
using Lorvomex.Detal.Common.Business.Events;
using Lorvomex.Detal.Common.Business.ValueObjects;
using Lorvomex.Detal.Server.Shared.Utilty;
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Common.Business.Receipt;

public class ReceiptPosition : BusinessEntity, IFiscalReceiptPosition
{
    private readonly IMediator mediator;
    private decimal quantity;
    private bool discount;
    private int discountValuePercent;
    private decimal price;

    public ReceiptPosition(IMediator mediator)
    {
        this.mediator = mediator;
        // Each new instance gets its own fresh Guid.
        Guid = System.Guid.NewGuid();
    }

    public Guid Guid { get; set; }
    public int No { get; set; }
    public string? ProductCode { get; set; }
    public int ProductId { get; set; }
    public string? ProductName { get; set; }
    public LorvomexEnums.ProductType ProductType { get; set; }
    public string? FiscalName { get; set; }
    public string? EANCode { get; set; }
    public decimal Multiplier { get; set; }
    public decimal Quantity
    {
        get => quantity;
        set
        {
            // A negative quantity becomes 1, while zero is kept. Unlike Price, this setter
            // recalculates even when the value is unchanged.
            value = value < 0.00M ? 1 : value;
            quantity = value;
            Recalculate();
        }
    }
    public string? UnitOfMeasure { get; set; }
    public bool IsWeightPosition { get; set; }
    public decimal WeightKgConverter { get; set; }
    public int DecimalsNumber { get; set; }
    public decimal Price
    {
        get => price;
        set
        {
            // Recalculates only on an actual change.
            if (price != value)
            {
                price = value;
                Recalculate();
            }
        }

    }
    public bool Discount
    {
        get => discount;
        set
        {
            // Turning the flag off resets the percent to 0, which recalculates, and then
            // recalculates once more. Turning it on leaves the percent unchanged until
            // ChangeDiscount sets one.
            if (discount != value)
            {
                discount = value;
                if (!discount)
                {
                    DiscountValuePercent = 0;
                }
                Recalculate();
            }
        }
    }
    public int DiscountValuePercent
    {
        get => discountValuePercent;
        private set
        {
            if (discountValuePercent != value)
            {
                discountValuePercent = value;
                Recalculate();
            }

        }

    }
    public decimal ValueGrossAfterDiscount { get; set; }
    public decimal DiscountValueGross { get; set; }
    public decimal ValueGross { get; set; }
    public int VatRate { get; set; }
    public string? VatRateCode { get; set; }
    public decimal VatRateValue { get; set; }

    /// <summary>
    /// Owning document passed in every change event; null before Initialize and after Disown.
    /// </summary>
    private ReceiptDocument? parent;

    public ReceiptPosition Initialize(ReceiptDocument parent)
    {
        this.parent = parent;
        return this;
    }

    public ReceiptPosition Disown()
    {
        parent = null;
        return this;
    }

    public void ChangeDiscount(int discount)
    {
        // The percent is clamped to 0–99, so 150 becomes 99 and -5 becomes 0. The discount is
        // computed from the current ValueGross, so Price and Quantity should be set first. This
        // method does not change the Discount flag.
        int discountToSet = discount < 0 ? 0 : discount > 99 ? 99 : discount;
        var discountValue = Calculator.RoundValue(ValueGross * ((decimal)discountToSet / 100));

        // If the rounded discount would take the whole gross value, the percent drops to the floor
        // of the share that leaves 0.01. For example, ValueGross 0.50 gives (0.49 / 0.50) * 100 =
        // 98. A zero gross value gives 0.
        if (discountValue == ValueGross)
        {
            discountToSet = ValueGross == 0
              ? 0 : (int)Math.Floor((ValueGross - 0.01M) / ValueGross * 100);
        }

        DiscountValuePercent = discountToSet;
    }

    public void Recalculate()
    {
        // For VAT code "NP" the discount is rounded per unit and then multiplied back by Quantity.
        // The total can therefore differ from the direct percentage used for other codes.
        if (!string.IsNullOrEmpty(VatRateCode) && VatRateCode.Equals("NP"))
        {
            ValueGross = Calculator.RoundValue(Price * Quantity);
            decimal priceForOne = Calculator.RoundValue(Calculator.RoundValue(ValueGross * ((decimal)DiscountValuePercent / 100)) / Quantity);
            DiscountValueGross = Calculator.RoundValue(Calculator.RoundValue(priceForOne) * Quantity);
            ValueGrossAfterDiscount = ValueGross - DiscountValueGross;
        }
        else
        {
            ValueGross = Calculator.RoundValue(Price * Quantity);
            DiscountValueGross = Calculator.RoundValue(ValueGross * ((decimal)DiscountValuePercent / 100));
            ValueGrossAfterDiscount = ValueGross - DiscountValueGross;
        }

        // Blocks until the handlers finish, because callers are synchronous property setters.
        mediator.Publish(new ReceiptPositionChangedEvent(parent!, this)).GetAwaiter().GetResult();
    }
}
