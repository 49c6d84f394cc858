/*
 * Holds one name and value pair of a product dimension.
 */
namespace Lorvomex.Detal.Common.UI.ViewModels;

public class ProductDimensionsViewModel
{
    public int No { get; set; }
    public string Name { get; set; }
    public string Value { get; set; }
}
