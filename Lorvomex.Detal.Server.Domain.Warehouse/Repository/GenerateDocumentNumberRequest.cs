/*
 * Immutable record carrying the inputs for generating a document number within a series: user,
 * date, warehouse, accounting pattern, series code, template, numeration type and flags.
 */
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Server.Domain.Warehouse.Repository;

/// <summary>
/// Parametry generowania numeru dokumentu magazynowego dla serii.
/// </summary>
public record GenerateDocumentNumberRequest(
    string UserName,
    DateTime DocumentDate,
    string WarehouseCode,
    string AccountingPattern,
    string SeriesCode,
    string NumberTemplate,
    LorvomexEnums.DocumentSerieNumeration NumerationType,
    bool IsBuffer,
    int WarehouseId,
    bool SerieIsDepartment)
{
    /// <summary>
    /// These four replace the generated properties and are seeded from their constructor arguments,
    /// so a with expression can change them.
    /// </summary>
    public string NumberTemplate { get; init; } = NumberTemplate;

    public LorvomexEnums.DocumentSerieNumeration NumerationType { get; init; } = NumerationType;

    public bool IsBuffer { get; init; } = IsBuffer;

    public int WarehouseId { get; init; } = WarehouseId;
}
