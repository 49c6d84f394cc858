/*
 * Holds a product's identity and name, a quantity, and its stock available for sale.
 */
namespace Lorvomex.Detal.Server.Domain.Warehouse.Data;

public class SaleDocumentStockForSaleDto
{
    public decimal Quantity { get; set; }
    public decimal StockForSale { get; set; }
    public int ProductId { get; set; }
    public string? ProductName { get; set; }
}
