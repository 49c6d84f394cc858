/*
 * Immutable pair of registry and payment form identifiers for a sale.
 */
namespace Lorvomex.Detal.Server.Domain.Sales.Business.Values
{
    public record SalePaymentSettings(int RegistryId, int PaymentFormId);
}
