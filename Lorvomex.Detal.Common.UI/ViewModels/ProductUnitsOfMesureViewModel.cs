/*
 * Holds one unit-of-measure row with whole-number values.
 */
namespace Lorvomex.Detal.Common.UI.ViewModels;

public class ProductUnitsOfMesureViewModel
{
    public int No { get; set; }
    public int Value { get; set; }
    public int ConvertedValue { get; set; }
    public string UnitOfMeasure { get; set; }
}
