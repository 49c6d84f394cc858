/*
 * Holds the values for inserting a relation between two operations, identified by id.
 */
namespace Lorvomex.Detal.Server.Domain.Warehouse.Repository;

public record InsertRelationRequest(
    short Flag,
    short Type,
    int FirstOperationId,
    int SecondOperationId,
    decimal Quantity,
    decimal Value,
    DateTime Date);
