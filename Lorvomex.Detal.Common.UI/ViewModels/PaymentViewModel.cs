/*
 * Holds one row of a payment list for display.
 */
namespace Lorvomex.Detal.Common.UI.ViewModels;

public class PaymentViewModel
{
    public int No { get; init; }
    public string Contractor { get; init; }
    public string Code { get; init; }
    public string Type { get; init; }
    public DateTime Date { get; init; }
    public decimal Value { get; init; }
}
