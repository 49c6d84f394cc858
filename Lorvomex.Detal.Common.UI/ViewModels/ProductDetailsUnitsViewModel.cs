/*
 * Holds one unit row of product details together with its converter.
 */
namespace Lorvomex.Detal.Common.UI.ViewModels;

public class ProductDetailsUnitsViewModel
{
    public int No { get; internal set; }
    public string Name { get; internal set; }
    public decimal Converter { get; internal set; }
}
