/*
 * Row shapes for a changed-products query: product rows with a ModifyDate, separate price rows and
 * unit rows, and deleted-product rows. Price and unit rows hold a ProductId and no product data of
 * their own, so one product can have any number of either, and the consumer matches them to
 * products by that id.
 */
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Server.Domain.Products.Data;

public class RetrieveChangedProductsQueryDto
{
    public class RetrieveProducts
    {
        public int Id { get; set; }
        public DateTime ModifyDate { get; set; }
        public bool IsActive { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public LorvomexEnums.ProductType Type { get; set; }
        public string Unit { get; set; }
        public string DefaultUnit { get; set; }
        public int VatRateId { get; set; }
        public int? GroupId { get; set; }
        public int KindId { get; set; }
        public string Note { get; set; }
        public string FiscalName { get; set; }
        /// <summary>
        /// These four and MinPriceLastThirtyDays are nullable, so a product can have no
        /// per-kilogram or per-litre values.
        /// </summary>
        public decimal? PricePerKg { get; set; }
        public decimal? PricePerLiter { get; set; }
        public decimal? WeightConverter { get; set; }
        public decimal? CapacityConverter { get; set; }
        public decimal? MinPriceLastThirtyDays { get; set; }
    }

    public class RetrievePrices
    {
        public int ProductId { get; set; }
        public LorvomexEnums.SalePriceType PriceType { get; set; }
        public LorvomexEnums.PriceKind PriceKind { get; set; }
        public decimal PriceValue { get; set; }
        public string PriceCurrency { get; set; }
    }

    public class RetrieveUnits
    {
        public int ProductId { get; set; }
        /// <summary>
        /// UnitId is a Guid, unlike the int ProductId, and each unit row carries its own multiplier
        /// and barcode.
        /// </summary>
        public Guid UnitId { get; set; }
        public string UnitValue { get; set; }
        public string UnitName { get; set; }
        public bool UnitIsDefault { get; set; }
        public decimal UnitMultiplier { get; set; }
        public string Barcode { get; set; }
    }

    /// <summary>
    /// Deleted products carry only their Id and ModifyDate, which is enough for a consumer to drop
    /// them by id.
    /// </summary>
    public class RetrieveDeletedProducts
    {
        public int Id { get; set; }
        public DateTime ModifyDate { get; set; }
    }
}
