/*
 * Turns business positions into XmlSalePosition metadata for a given VAT registry and sale price
 * type. Corrected positions also carry the original document's id, its shortcut, the original
 * position id and an after-correction flag.
 */
using Lorvomex.Detal.Server.Domain.Sales.Business;
using Lorvomex.Detal.Server.Domain.Sales.Metadata;
using static Lorvomex.Detal.Server.Shared.WellKnown.LorvomexEnums;

namespace Lorvomex.Detal.Server.Domain.Sales.Factories
{
    public interface IMetadataSalePositionFactory
    {
        XmlSalePosition Publish(Position position, int vatRegistryId, SalePriceType salePriceType);

        XmlSalePosition PublishCorrection(
            CorrectedPosition position,
            int vatRegistryId,
            SalePriceType salePriceType,
            int originalDocumentId,
            string originalDocumentShortcut,
            int originalPositionId,
            bool isAfterCorrection);
    }
}
