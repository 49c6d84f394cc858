/*
 * Stock levels of one product in one warehouse: in stock and for sale.
 */
namespace Lorvomex.Detal.Server.Domain.Products.Data;

public class RetrieveProductInventoryStateQueryDto
{
    public int WarehouseId { get; set; }
    public decimal InStock { get; set; }
    public decimal ForSale { get; set; }
}
