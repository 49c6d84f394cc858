/*
 * Groups the values for inserting one position of a correction document as an immutable record,
 * tied to its document by CorrectionDocumentId.
 */
namespace Lorvomex.Detal.Server.Domain.Warehouse.Repository;

/// <summary>
/// ContractorId is the only member declared nullable, so a position may be recorded without a
/// contractor.
/// </summary>
public record InsertCorrectionPositionRequest(
    int CorrectionDocumentId,
    short OrderNumber,
    int ProductId,
    string ProductCode,
    string Description,
    string UserUnit,
    string RecordUnit,
    decimal QuantityPerSet,
    decimal Price,
    string AccountingPattern,
    string ForeignCode,
    int Register,
    int SourcePositionId,
    int InventoryId,
    int? ContractorId,
    DateTime PositionDate,
    short PositionType,
    decimal Quantity,
    decimal Value,
    bool IsCompensation,
    int SourceDocumentId);
