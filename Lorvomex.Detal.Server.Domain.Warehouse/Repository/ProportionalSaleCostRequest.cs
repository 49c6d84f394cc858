/*
 * Immutable value-equal record that carries only one sale document transaction id.
 */
namespace Lorvomex.Detal.Server.Domain.Warehouse.Repository;

public record ProportionalSaleCostRequest(int SaleDocumentTransactionId);
