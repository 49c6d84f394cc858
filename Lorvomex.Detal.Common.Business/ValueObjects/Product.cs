/*
 * Describes a product as data fixed through object initializers, with nested price and unit types;
 * one product may hold several prices and units, and each unit may hold several barcodes.
 */
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Common.Business.ValueObjects;

public class Product
{
    /// <summary>
    /// Empty lists keep Prices and Units non-null when an initializer leaves them unset.
    /// </summary>
    public Product()
    {
        this.Prices = new List<Price>();
        this.Units = new List<Unit>();
    }

    public int Id { get; init; }

    public string Code { get; init; }

    public string Name { get; init; }

    public LorvomexEnums.ProductType Type { get; init; }

    public int VatRateId { get; init; }

    public string FiscalName{ get; init; }

    public IReadOnlyList<Price> Prices { get; init; }

    public IReadOnlyList<Unit> Units { get; init; }

    public class Price
    {
        public LorvomexEnums.SalePriceType Type { get; init; }

        public LorvomexEnums.PriceKind Kind { get; init; }

        public decimal Value { get; init; }

        public string Currency { get; init; }
    }

    public class Unit
    {
        /// <summary>
        /// An empty list keeps Barcodes non-null for a unit created without barcodes.
        /// </summary>
        public Unit()
        {
            this.Barcodes = new List<string>();
        }

        public Guid Id { get; init; }

        public string Name { get; init; }

        public string Value { get; init; }

        public bool IsDefault { get; init; }

        public decimal Multiplier { get; init; }

        public IReadOnlyList<string> Barcodes { get; init; }
    }
}
