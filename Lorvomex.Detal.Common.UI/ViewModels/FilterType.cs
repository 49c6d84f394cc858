/*
 * Filter kinds: price bounds, sorting, out-of-stock products and date bounds.
 */
namespace Lorvomex.Detal.Common.UI.ViewModels
{
    public enum FilterType
    {
        MinPrice,
        MaxPrice,
        Sorting,
        OutOfStockProduct,
        MinDate,
        MaxDate
    }
}
