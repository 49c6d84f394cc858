/*
 * Carries a gift card's id, product id, value, code, name and scanned barcode.
 */
namespace Lorvomex.Detal.Common.UI.ViewModels;

public class GiftCardViewModel
{
    public int Id { get; set; }
    public int ProductId { get; set; }
    public decimal Value { get; set; }
    public string? Code { get; set; }
    public string? Name { get; set; }
    public string? ScannedBarcode { get; set; }
}
