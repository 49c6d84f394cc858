/*
 * Holds a fixed set of filter settings: a type and name, optional price and date bounds, a sorting
 * option and an out-of-stock flag. All of them are set once in the constructor and exposed
 * read-only.
 */
using Lorvomex.Detal.Common.UI.Components.Drawer;

namespace Lorvomex.Detal.Common.UI.ViewModels;

public class FiltersViewModel
{
    /// <summary>
    /// Only filterType and filterName are required. Omitted bounds stay null, sorting defaults to
    /// SortingOptions.None and the out-of-stock flag defaults to false. No check relates the
    /// minimum and maximum values.
    /// </summary>
    public FiltersViewModel(
        FilterType filterType,
        string filterName,
        decimal? minPrice = null,
        decimal? maxPrice = null,
        SortingOptions sorting = SortingOptions.None,
        bool outOfStockProduct = false,
        DateTime? minDate = null,
        DateTime? maxDate = null)
    {
        FilterType = filterType;
        FilterName = filterName;
        MinPrice = minPrice;
        MaxPrice = maxPrice;
        Sorting = sorting;
        OutOfStockProduct = outOfStockProduct;
        MinDate = minDate;
        MaxDate = maxDate;
    }

    public FilterType FilterType { get; }

    public string FilterName { get; }

    public decimal? MinPrice { get; }

    public decimal? MaxPrice { get; }

    public DateTime? MinDate { get; }

    public DateTime? MaxDate { get; }

    public SortingOptions Sorting { get; }

    public bool OutOfStockProduct { get; }
}
