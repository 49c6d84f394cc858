/*
 * Declares CorrectedPosition, an immutable record of one corrected line's current and source
 * quantities and values, and DocumentNumber, whose CreateFromXml reads a document's identifiers
 * from XML with a SaleDocument root element.
 */
using System.Xml.Linq;

namespace Lorvomex.Detal.Server.Domain.Sales.Business;

public record CorrectedPosition(
    Guid Guid,
    int CorrectedPositionId,
    int No,
    int ProductId,
    string Description,
    decimal UserQuantity,
    decimal RecordQuantity,
    string UserUnit,
    string RecordUnit,
    int VatRateId,
    decimal PriceNet,
    decimal PriceGross,
    decimal BasePrice,
    decimal SalePriceNet,
    decimal SalePriceGross,
    decimal ValueNet,
    decimal ValueVat,
    decimal ValueGross,
    decimal SourceUserQuantity,
    decimal SourceRecordQuantity,
    decimal SourceValueNet,
    decimal SourceValueVat,
    decimal SourceValueGross,
    string JPK_V7,
    string CN,
    string PKWiU);

public record DocumentNumber(
    int Id,
    string DocumentCode,
    int NumberInSerie,
    int Period)
{
    public static DocumentNumber CreateFromXml(XDocument xDocument)
    {
        // A missing root or child gives a null Value, which Convert.ToInt32 turns into 0, so an
        // absent Id, SeriesNo or Period yields 0; non-integer text throws FormatException.
        var documentId = Convert.ToInt32(xDocument.Element("SaleDocument")?.Element("Id")?.Value);
        var documentCode = xDocument.Element("SaleDocument")?.Element("DocumentNumber")?.Value;
        var seriesNumber = Convert.ToInt32(xDocument.Element("SaleDocument")?.Element("SeriesNo")?.Value);
        var period = Convert.ToInt32(xDocument.Element("SaleDocument")?.Element("Period")?.Value);

        return new DocumentNumber(
            documentId,
            documentCode ?? string.Empty,
            seriesNumber,
            period);
    }
}
