/*
 * Positional record pairing a document type and series with optional department, warehouse, kind,
 * catalog and marker numbers.
 */
using Lorvomex.Detal.Server.Shared.CacheEntities;

namespace Lorvomex.Detal.Server.Domain.Warehouse.Business.Values;

public record WarehouseDocumentCharacteristics(
    DocumentType DocumentType,
    DocumentSerie DocumentSerie,
    int? Department,
    int? Warehouse,
    int? Kind,
    int? Catalog,
    int? Marker
);
