/*
 * Holds product quantities for one warehouse: the quantity in stock and the quantity for sale.
 */
namespace Lorvomex.Detal.Common.UI.ViewModels;

public class ProductStocksViewModel
{
    public int No { get; set; }
    public string WarehouseName { get; set; }
    public string WarehouseAddress { get; set; }
    public decimal QuantityInWarehouse { get; set; }
    public decimal QuantityForSale { get; set; }
}
