/*
 * Carries, as one immutable positional record with value equality, the values needed to insert a
 * correction operation.
 */
namespace Lorvomex.Detal.Server.Domain.Warehouse.Repository;

public record InsertCorrectionOperationRequest(
    short Flag,
    int OwnerId,
    string ForeignCode,
    string ProductCode,
    int ProductId,
    int TransactionId,
    DateTime SettlementDate,
    decimal Quantity,
    decimal Value,
    int OwnerBase,
    short Subtype);
