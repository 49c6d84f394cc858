/*
 * Builds XmlSalePosition records from sale positions. Publish copies an ordinary position.
 * PublishCorrection is called with isAfterCorrection false to emit the position as it stood before
 * correction, or true to emit the corrected difference. Both methods start from PreparePredefined,
 * which sets constant fields and creates empty reservation lists, and then overwrite what they
 * need, so a field set there can be replaced later, as Compensation is.
 */
using Lorvomex.Detal.Server.Domain.Sales.Business;
using Lorvomex.Detal.Server.Domain.Sales.Metadata;
using Lorvomex.Detal.Server.Shared.WellKnown;
using static Lorvomex.Detal.Server.Shared.WellKnown.LorvomexEnums;

namespace Lorvomex.Detal.Server.Domain.Sales.Factories;

public class MetadataSalePositionFactory : IMetadataSalePositionFactory
{
    /// <summary>
    /// Copies fields one to one; currency and Pln values receive the same number, and the sale
    /// gross price fills both PriceListPriceGross and OriginalPriceListPrice.
    /// </summary>
    public XmlSalePosition Publish(Position position, int vatRegistryId, SalePriceType salePriceType)
    {
        var result = PreparePredefined(new XmlSalePosition());

        result.ModificationStatus = default;
        result.Guid = position.Guid;

        result.NodeId = position.No;
        result.ProductId = position.ProductId;
        result.Description = position.Description;
        result.UserUnit = position.UserUnit;
        result.RecordUnit = position.RecordUnit;
        result.UserQuantity = position.UserQuantity;
        result.RecordQuantity = position.RecordQuantity;
        result.PriceNet = position.PriceNet;
        result.PriceGross = position.PriceGross;
        result.VatRateId = position.VatRateId;
        result.ValueNet = result.ValueNetPln = position.ValueNet;
        result.ValueGross = result.ValueGrossPln = position.ValueGross;
        result.ValueVat = result.ValueVatPln = position.ValueVat;
        result.OriginalBasePrice = position.BasePrice;
        result.PriceListPriceNet = position.SalePriceNet;
        result.PriceListPriceGross = position.SalePriceGross;
        result.OriginalPriceListPrice = position.SalePriceGross;
        result.JPK_V7 = position.JPK_V7;
        result.CN = position.CN;
        result.PKWiU = position.PKWiU;
        result.VatRegistry = vatRegistryId;
        result.PriceType = salePriceType;

        return result;
    }

    public XmlSalePosition PublishCorrection(CorrectedPosition position, int vatRegistryId, SalePriceType salePriceType, int originalDocumentId, string originalDocumentShortcut, int originalPositionId, bool isAfterCorrection)
    {
        // Each amount is source minus current, clamped at zero: source 5 and current 3 gives 2,
        // while source 3 and current 5 gives 0 instead of -2.
        var userQuantity = Math.Max(0, position.SourceUserQuantity - position.UserQuantity);
        var recordQuantity = Math.Max(0, position.SourceRecordQuantity - position.RecordQuantity);
        var valueNet = Math.Max(0, position.SourceValueNet - position.ValueNet);
        var valueGross = Math.Max(0, position.SourceValueGross - position.ValueGross);
        var valueVat = Math.Max(0, position.SourceValueVat - position.ValueVat);

        var result = PreparePredefined(new XmlSalePosition());

        result.ModificationStatus = default;
        // After-correction lines get a fresh Guid so they do not share the source position's Guid;
        // the before line keeps it.
        result.Guid = isAfterCorrection ? Guid.NewGuid() : position.Guid;
        result.NodeId = position.No;
        result.ProductId = position.ProductId;
        result.Description = position.Description;
        result.UserUnit = position.UserUnit;
        result.RecordUnit = position.RecordUnit;
        // The before line carries the full source quantities and values; the after line carries
        // the clamped differences computed above.
        result.UserQuantity = isAfterCorrection ? userQuantity : position.SourceUserQuantity;
        result.RecordQuantity = isAfterCorrection ? recordQuantity : position.SourceRecordQuantity;
        result.PriceNet = position.PriceNet;
        result.PriceGross = position.PriceGross;
        result.VatRateId = position.VatRateId;
        result.ValueNet = result.ValueNetPln = isAfterCorrection ? valueNet : position.SourceValueNet;
        result.ValueGross = result.ValueGrossPln = isAfterCorrection ? valueGross : position.SourceValueGross;
        result.ValueVat = result.ValueVatPln = isAfterCorrection ? valueVat : position.SourceValueVat;
        result.OriginalBasePrice = position.BasePrice;
        result.PriceListPriceNet = position.SalePriceNet;
        result.PriceListPriceGross = position.SalePriceGross;
        result.OriginalPriceListPrice = position.SalePriceGross;
        result.JPK_V7 = position.JPK_V7;
        result.CN = position.CN;
        result.PKWiU = position.PKWiU;
        result.VatRegistry = vatRegistryId;
        result.PriceType = salePriceType;

        // Unifikacja z MSSQL:
        // typ 0 - pozycja korekty
        // typ 1 - pozycja skorygowana
        result.Compensation = !isAfterCorrection ? 1 : 0;
        // Prices are made non-negative after copying, so -12.50 becomes 12.50; quantities and
        // values are left as computed.
        result.PriceNet = Math.Abs(result.PriceNet);
        result.PriceGross = Math.Abs(result.PriceGross);
        result.PriceListPriceNet = Math.Abs(result.PriceListPriceNet);
        result.PriceListPriceGross = Math.Abs(result.PriceListPriceGross);
        result.OriginalPriceListPrice = Math.Abs(result.OriginalPriceListPrice);
        result.OriginalBasePrice = Math.Abs(result.OriginalBasePrice);
        // Both lines point back to the same source document, shortcut and position id.
        result.CorrectedDocumentId = originalDocumentId;
        result.CorrectedDocumentShortcut = originalDocumentShortcut;
        result.CorrectedPositionId = originalPositionId;
        // Exactly one of the two flags is true, and it matches the Compensation value set above.
        if (isAfterCorrection)
        {
            result.IsCorrectedPosition = false;
            result.IsCorrectionPosition = true;
        }
        else
        {
            result.IsCorrectedPosition = true;
            result.IsCorrectionPosition = false;
        }

        return result;
    }

    /// <summary>
    /// Wypełnia pola które dla synchronizacji Multi zawierają stałe wartości
    /// </summary>
    private XmlSalePosition PreparePredefined(XmlSalePosition xmlPosition)
    {
        // Callers run this before their own assignments, so any later value wins over these
        // defaults.
        xmlPosition.ParentId = 0;
        xmlPosition.Compensation = 0;
        xmlPosition.IsNewCorrectPosition = false;
        xmlPosition.AccountingPattern = string.Empty;
        xmlPosition.OriginalPriceListPriceCurrency = string.Empty;
        xmlPosition.OriginalBasePriceCurrency = string.Empty;

        // New empty lists mean each published position starts with no reservations rather than a
        // null list.
        xmlPosition.Reservations = new List<XmlReservation>();
        xmlPosition.ReservationDeliveries = new List<XmlReservationDelivery>();
        return xmlPosition;
    }
}
