/*
 * Reads a warehouse document's id, code, series number and period from an InventoryDocument XML
 * root into an immutable record.
 */
using System.Xml.Linq;

namespace Lorvomex.Detal.Server.Domain.Warehouse.Business;

public record DocumentNumber(int Id, string DocumentCode, int NumberInSerie, int Period)
{
    /// <summary>
    /// A missing element gives 0 for the numeric fields and an empty string for the code. Text that
    /// is not an integer makes Convert.ToInt32 throw.
    /// </summary>
    public static DocumentNumber CreateFromXml(XDocument xDocument) =>
        new(
            Convert.ToInt32(xDocument.Element("InventoryDocument")?.Element("Id")?.Value),
            xDocument.Element("InventoryDocument")?.Element("DocumentNumber")?.Value ?? string.Empty,
            Convert.ToInt32(xDocument.Element("InventoryDocument")?.Element("SeriesNo")?.Value),
            Convert.ToInt32(xDocument.Element("InventoryDocument")?.Element("Period")?.Value));
}
