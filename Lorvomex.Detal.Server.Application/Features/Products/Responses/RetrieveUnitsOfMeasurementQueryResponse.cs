/*
 * Reply holding a read-only list of nested UnitOfMeasure records. Each record has nullable audit
 * fields, an ElementId, shortcut and description text, weight and volume flags with their decimal
 * converters, and a count of decimals.
 */
namespace Lorvomex.Detal.Server.Application.Features.Products.Responses;

public record RetrieveUnitsOfMeasurementQueryResponse(
    IReadOnlyList<RetrieveUnitsOfMeasurementQueryResponse.UnitOfMeasure> UnitOfMeasures)
{
    public record UnitOfMeasure(
        int? Id,
        int? CreatedBy,
        DateTime? CreatedAt,
        int? ModifiedBy,
        DateTime? ModifiedAt,
        int ElementId,
        string Shortcut,
        string Description,
        bool IsActive,
        bool IsWeight,
        decimal Converter,
        bool IsVolumetric,
        decimal VolumetricConverter,
        int DecimalsNumber
    );
}
