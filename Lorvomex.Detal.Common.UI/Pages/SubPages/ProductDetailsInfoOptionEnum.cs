/*
 * Sections of the product details view, numbered from 1 to 5.
 */
namespace Lorvomex.Detal.Common.UI.Pages.SubPages;

public enum ProductDetailsInfoOptionEnum
{
    ProductInfo = 1,

    ProductDimensions = 2,

    ProductUnitOfMeasure = 3,

    Documentation = 4,

    ViewStocks = 5
}
