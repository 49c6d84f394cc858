/*
 * Carries filter choices from a drawer to whoever handles the submit: optional price and date
 * bounds, a sort order, and whether out-of-stock products are included, with unset bounds left
 * null.
 */
namespace Lorvomex.Detal.Common.UI.Components.Drawer;

public class FilterSubmitEventArgs
{
    public decimal?        MinPrice          { get; set; }
    public decimal?        MaxPrice          { get; set; }
    public DateTime?        MinDate          { get; set; }
    public DateTime?        MaxDate          { get; set; }
    public SortingOptions  Sorting           { get; set; }
    /// <summary>
    /// The only constructor always assigns this, so the default of true is replaced on every
    /// instance.
    /// </summary>
    public bool            OutOfStockProduct { get; set; } = true;

    /// <summary>
    /// The parameter order differs from the property order, because sorting and the stock flag come
    /// before the two dates.
    /// </summary>
    public FilterSubmitEventArgs(decimal? minPrice,
                                 decimal? maxPrice,
                                 SortingOptions sorting,
                                 bool outOfStockProduct,
                                 DateTime? minDate,
                                 DateTime? maxDate)
    {
        MinPrice          = minPrice;
        MaxPrice          = maxPrice;
        Sorting           = sorting;
        OutOfStockProduct = outOfStockProduct;
        MinDate           = minDate;
        MaxDate           = maxDate;
    }
}
