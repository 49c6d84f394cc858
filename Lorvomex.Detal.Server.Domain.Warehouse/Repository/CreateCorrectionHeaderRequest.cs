/*
 * Immutable record carrying the inputs for creating a correction document header: user, date,
 * warehouse, source document, optional contractor ids, document types and the correction series.
 * Its last three values match GeneratedDocumentNumber's DocumentCode, SerieNumber and Period.
 */
using Lorvomex.Detal.Server.Shared.CacheEntities;

namespace Lorvomex.Detal.Server.Domain.Warehouse.Repository;

/// <summary>
/// Parametry tworzenia nagłówka dokumentu korygującego.
/// </summary>
public record CreateCorrectionHeaderRequest(
    int UserId,
    string UserName,
    DateTime DocumentDate,
    string WarehouseCode,
    int WarehouseDocumentId,
    int WarehouseId,
    int InventoryId,
    short Marker,
    int KindId,
    int CatalogId,
    decimal SourceDocumentValue,
    int? ContractorId,
    int? ContractorAddressId,
    int? ContractorDepartmentId,
    string AccountingPattern,
    DocumentType SourceDocumentType,
    DocumentType CorrectionDocumentType,
    DocumentSerie CorrectionDocumentSerie,
    string DocumentCode,
    int SerieNumber,
    short Period,
    bool SerieIsDepartment)
{
    /// <summary>
    /// Replaces the compiler-generated property and is seeded from the Period argument, so it can
    /// be reset with a with expression, e.g. request with { Period = 3 }.
    /// </summary>
    public short Period { get; init; } = Period;
}
