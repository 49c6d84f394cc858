/*
 * One line of a sale document: its numbering, product reference, texts, quantities in both Unit
 * and RecordUnit, prices and values in Pln-suffixed and plain forms, the VAT rate id and the
 * product type. ProductType is init-only while every other property stays settable, and every
 * string defaults to empty.
 */
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Server.Domain.Sales.Data;

public class RetrieveSaleDocumentPositionDto
{
    public System.Guid Guid { get; set; }

    public int Id { get; set; }

    public int No { get; set; }

    public int ProductId { get; set; }

    public string Code { get; set; } = string.Empty;

    public string Description { get; set; } = string.Empty;

    public string Ean { get; set; } = string.Empty;

    public string Unit { get; set; } = string.Empty;

    public string RecordUnit { get; set; } = string.Empty;

    public decimal Quantity { get; set; }

    public decimal RecordQuantity { get; set; }

    public decimal PriceValuePln { get; set; }

    public decimal PriceValue { get; set; }

    public decimal NetValuePln { get; set; }

    public decimal VatValuePln { get; set; }

    public decimal NetValue { get; set; }

    public decimal GrossValue { get; set; }

    public int VatRateId { get; set; }

    public LorvomexEnums.ProductType ProductType { get; init; }
}
