/*
 * Immutable source warehouse document holding its characteristics, issuing user, issue date and
 * line positions.
 */
namespace Lorvomex.Detal.Server.Domain.Warehouse.Business.Values;

/// <summary>
/// Contractor is optional and stays null unless one is passed.
/// </summary>
public record OriginDocument(
    WarehouseDocumentCharacteristics WarehouseDocumentCharacteristics,
    Guid Guid,
    int UserId,
    DateTime IssueDate,
    IReadOnlyList<OriginDocumentPosition> Positions,
    WarehouseContractor? Contractor = default);
