/*
 * One line of a sale document being partly returned: the original line data plus an editable
 * ReturnQuantity. ReturnQuantity is kept between zero and RecordQuantity by the increment and
 * decrement methods. QuantityChanged is raised only when the stored value actually changes.
 */
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Common.UI.ViewModels;

public class PartialReturnSaleDocumentPositionsViewModel
{
    /// <summary>
    /// Not raised when ReturnQuantity is set to its current value.
    /// </summary>
    public event Action QuantityChanged;
    public Guid Guid { get; set; }
    public int Id { get; init; }
    public int No { get; init; }
    public int ProductId { get; init; }
    public string Code { get; init; }
    public bool IsWeightPosition { get; set; }
    public int DecimalsNumber { get; set; }
    public string Description { get; init; }
    public string Ean { get; init; }
    public decimal Quantity { get; init; }
    public decimal RecordQuantity { get; init; }
    public string Unit { get; init; }
    public string RecordUnit { get; init; }
    public decimal PriceValuePln { get; init; }
    public decimal PriceValue { get; init; }
    public decimal NetValuePln { get; init; }
    public decimal VatValuePln { get; init; }
    public decimal NetValue { get; init; }
    public decimal GrossValue { get; init; }
    public int VatRateId { get; init; }
    private decimal _returnQuantity;
    public decimal ReturnQuantity
    {
        get => _returnQuantity;
        set
        {
            if (_returnQuantity != value)
            {
                _returnQuantity = value;
                QuantityChanged?.Invoke(); // trigger event
            }
        }
    }

    public LorvomexEnums.ProductType ProductType { get; init; }

    /// <summary>
    /// Subtracts one only while the return quantity is above zero.
    /// </summary>
    public void DecrementQuantity()
    {
        if (ReturnQuantity > decimal.Zero)
        {
            ReturnQuantity--;
        }
    }

    /// <summary>
    /// Clamps to RecordQuantity. For example, with RecordQuantity 5 and ReturnQuantity 4, adding 3
    /// gives 5. At the limit nothing changes and no event fires.
    /// </summary>
    public void IncrementQuantity(int quantity)
    {
        if (ReturnQuantity < RecordQuantity)
        {
            ReturnQuantity = Math.Min(ReturnQuantity + quantity, RecordQuantity);
        }
    }
}
