/*
 * Holds one attachment row of product details; most setters are internal to this assembly.
 */
namespace Lorvomex.Detal.Common.UI.ViewModels;

public class ProductDetailsAttachemntsViewModel
{
    public int No { get; internal set; }
    public string Name { get; set; }
    public int AttachemntId { get; set; }
    public decimal FileSize { get; internal set; }
    public string Description { get; internal set; }
}
