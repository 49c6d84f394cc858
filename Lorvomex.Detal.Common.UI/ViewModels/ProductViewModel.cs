/*
 * Holds one product row with quantity, price and discount fields. Quantity is at least one, Price
 * is rounded to two decimals, and turning the discount off resets its percentage.
 */
using Lorvomex.Detal.Server.Shared.WellKnown;
using static Lorvomex.Detal.Server.Shared.WellKnown.LorvomexEnums;

namespace Lorvomex.Detal.Common.UI.ViewModels;

public class ProductViewModel
{
    private int quantity;
    private bool discount;
    private int discountValuePercent;
    private decimal price;

    public int No { get; set; }
    public int ProductId { get; set; }
    public string ProductCode { get; set; }
    public string ProductName { get; set; }
    public ProductType ProductType { get; set; }
    public string SearchCode { get; set; }
    public string SearchName { get; set; }
    public string EANCode { get; set; }
    /// <summary>
    /// Zero or negative values become 1. For example, setting -3 stores 1.
    /// </summary>
    public int Quantity
    {
        get => quantity;
        set
        {
            value = value <= 0 ? 1 : value;
            quantity = value;
            CountValues();
        }
    }
    public string UnitOfMeasure { get; set; }
    public bool IsWeightUnitOfMeasure { get; set; }
    public decimal Price
    {
        get => price;
        // Math.Round with two digits rounds half to even. For example, 12.345 becomes 12.34 and
        // 12.355 becomes 12.36.
        set
        {
            price = Math.Round(value, 2);
        }
    }
    public bool Discount
    {
        get => discount;
        // Turning the discount off also sets DiscountValuePercent to 0 through its property, so no
        // old percentage is left behind.
        set
        {
            discount = value;
            if (!discount)
                DiscountValuePercent = 0;

            CountValues();
        }
    }
    public int DiscountValuePercent
    {
        get => discountValuePercent;
        set
        {
            discountValuePercent = value;
            CountValues();
        }
    }
    public decimal ValueGrossAfterDiscount { get; set; }
    public decimal DiscountValueGross { get; set; }
    public decimal ValueGross { get; set; }
    public int VatRate { get; set; }
    public string VatRateCode { get; set; }
    public decimal VatRateValue { get; set; }
    public bool CheckedPrint { get; set; }
    public decimal AmountToSale { get; set; }

    /// <summary>
    /// Stops at one, which the Quantity setter would also enforce.
    /// </summary>
    public void DecrementQuantity()
    {
        if (Quantity > 1)
            Quantity--;
    }

    /// <summary>
    /// Has no upper limit.
    /// </summary>
    public void IncrementQuantity()
    {
        Quantity++;
    }

    public void CountValues()
    {
    }
}
