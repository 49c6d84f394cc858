/*
 * Immutable record with value equality that groups the ids, date, user, warehouse and series
 * settings for a correction issue.
 */
namespace Lorvomex.Detal.Server.Domain.Warehouse.Repository;

public record IssueCorrectionRequest(
    int CorrectionDocumentId,
    int SourceTransactionId,
    DateTime Date,
    int UserId,
    string UserName,
    string WarehouseCode,
    string AccountingPattern,
    string SeriesCode,
    string NumberTemplate,
    int SeriesDepartment);
