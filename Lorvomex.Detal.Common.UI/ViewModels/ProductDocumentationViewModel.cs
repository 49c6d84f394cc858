/*
 * Holds one product document file with its size and unit.
 */
namespace Lorvomex.Detal.Common.UI.ViewModels;

public class ProductDocumentationViewModel
{
    public string FileName { get; set; }
    public decimal FileSize { get; set; }
    public string UnieOfMeasure { get; set; }
}
