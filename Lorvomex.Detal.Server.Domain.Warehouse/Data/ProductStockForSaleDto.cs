/*
 * Holds a product's unit of measure and its stock available for sale.
 */
namespace Lorvomex.Detal.Server.Domain.Warehouse.Data;

public class ProductStockForSaleDto
{
    public string? UnitOfMeasure { get; set; }
    public decimal StockForSale { get; set; }
}
