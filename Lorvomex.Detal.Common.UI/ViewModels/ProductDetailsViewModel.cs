/*
 * Holds the read-only product details shown in the UI. Only this assembly can set them, through
 * internal setters. IsActive is kept as a string ready for display. Per-kilogram and per-litre
 * prices, converters and the lowest price of the last thirty days are nullable, so a missing value
 * is null rather than zero. The Units and Attachments lists start empty, so they are never null
 * unless replaced.
 */
using Lorvomex.Detal.Server.Shared.WellKnown;
using static Lorvomex.Detal.Server.Shared.WellKnown.LorvomexEnums;

namespace Lorvomex.Detal.Common.UI.ViewModels;

public class ProductDetailsViewModel
{
    public int Id { get; internal set; }
    public decimal Availability { get; internal set; }
    public string DefaultUnitMeasure { get; internal set; }
    public string Note { get; internal set; }
    public string KindName { get; internal set; }
    public string IsActive { get; internal set; }
    public string PhotoImage { get; internal set; }
    public string ProductGroup { get; internal set; }
    public string ProductName { get; internal set; }
    public string ProductCode { get; internal set; }
    public string EANCode { get; internal set; }
    public decimal Price { get; internal set; }
    public string VatRateCode { get; internal set; }

    public decimal? PricePerKg { get; internal set; }
    public decimal? PricePerLiter { get; internal set; }
    public decimal? WeightConverter { get; internal set; }
    public decimal? CapacityConverter { get; internal set; }
    public decimal? MinPriceLastThirtyDays { get; internal set; }
    public ProductType Type { get; internal set; }

    public List<ProductDetailsUnitsViewModel> Units { get; internal set; } = new List<ProductDetailsUnitsViewModel>();
    public List<ProductDetailsAttachemntsViewModel> Attachments { get; internal set; } = new List<ProductDetailsAttachemntsViewModel>();
}
