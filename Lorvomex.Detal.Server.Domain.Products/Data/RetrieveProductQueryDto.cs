/*
 * One flat row that merges a product's fields with one price and one unit. Every price and unit
 * field is nullable, so a row can hold a product with no price or unit data. AmountToSale is
 * nullable as well.
 */
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Server.Domain.Products.Data;

public class RetrieveProductQueryDto
{
    public int Id { get; set; }
    public bool IsActive { get; set; }
    public string Code { get; set; }
    public string Name { get; set; }
    public LorvomexEnums.ProductType Type { get; set; }
    public int? GroupId { get; set; }
    /// <summary>
    /// This property is init-only, like the per-kilogram, per-litre, converter and minimum-price
    /// fields below. It can be assigned only during object initialization and not changed
    /// afterwards.
    /// </summary>
    public bool ForAdultsOnly { get; init; }
    public bool? GroupActive { get; set; }
    public string Unit { get; set; }
    public string DefaultUnit { get; set; }
    public int VatRateId { get; set; }
    public int KindId { get; set; }
    public string Note { get; set; }
    public string FiscalName { get; set; }
    public decimal? PricePerKg { get; init; }
    public decimal? PricePerLiter { get; init; }
    public decimal? WeightConverter { get; init; }
    public decimal? CapacityConverter { get; init; }
    public decimal? MinPriceLastThirtyDays { get; init; }
    public LorvomexEnums.SalePriceType? PriceType { get; set; }
    public LorvomexEnums.PriceKind? PriceKind { get; set; }
    public decimal? PriceValue { get; set; }
    public string PriceCurrency { get; set; }
    public Guid? UnitId { get; set; }
    public string UnitValue { get; set; }
    public string UnitName { get; set; }
    public bool? UnitIsDefault { get; set; }
    public decimal? UnitMultiplier { get; set; }
    public string Barcode { get; set; }
    public decimal? AmountToSale { get; set; }
}
