/*
 * Settlement states stored as short, each a distinct power of two.
 */
namespace Lorvomex.Detal.Server.Domain.Warehouse.Repository;

public enum TransactionSettlementStatus : short
{
    New = 4,

    PartiallySettled = 8,

    PendingInBuffer = 16,

    FullySettled = 32
}
