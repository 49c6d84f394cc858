/*
 * Immutable positional record that ISaleCharacteristicsFactory returns for each sale document
 * kind, bundling document type, series, optional numeric settings, price type and character.
 */
using Lorvomex.Detal.Server.Shared.CacheEntities;
using static Lorvomex.Detal.Server.Shared.WellKnown.LorvomexEnums;

namespace Lorvomex.Detal.Server.Domain.Sales.Business.Values
{
    public record SaleCharacteristics(
        DocumentType DocumentType,
        DocumentSerie DocumentSerie,
        int? PaymentRegistry, 
        int? PaymentForm, 
        int? Department, 
        int? Kind, 
        int? Catalog, 
        int? Marker,
        SalePriceType PriceType, 
        DocumentCharacter Character);
}
