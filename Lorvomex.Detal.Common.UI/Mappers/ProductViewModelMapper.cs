/*
 * Turns server product records into sale view models for one chosen price type, dropping any
 * product that cannot be offered. A local selector checks each product for a matching VAT rate, an
 * evidential unit and a positive price of that type. Failing any check yields null, which the loop
 * skips. Units of measure are consulted only to flag weight units.
 */
using Lorvomex.Detal.Common.Application.Models.CacheEntities;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Common.UI.ViewModels;
using Lorvomex.Detal.Server.Application.Features.Products.Responses;
using Lorvomex.Detal.Server.Shared.Extensions;
using Lorvomex.Detal.Server.Shared.WellKnown;
using static Lorvomex.Detal.Server.Application.Features.Products.Responses.RetrieveProductsQueryResponse;

namespace Lorvomex.Detal.Common.UI.Mappers;

public class ProductViewModelMapper : IProductViewModelMapper
{
    public IEnumerable<ProductViewModel> Map(IEnumerable<Product> source, LorvomexEnums.SalePriceType salePriceType, IEnumerable<Server.Shared.CacheEntities.VatRate> vatRates, IReadOnlyList<UnitOfMeasure> unitOfMeasures)
    {
        ProductViewModel? MapSelector(Product product, int no)
        {
            // When vatRates is null this lookup gives null, so every product is skipped.
            var vatRate = vatRates?.FirstOrDefault(x => x.Id == product.VatRateId);
            if (vatRate is null)
            {
                return null;
            }
            // The view model is built around this evidential unit: its value becomes the unit, and
            // its first non-empty barcode becomes the EAN code.
            var defaultUnit = product.Units.FirstOrDefault(x => x.Id == UnitOfMeasurement.EVIDENTIAL);
            if (defaultUnit is null)
            {
                return null;
            }
            var availablePrice = product.Prices.FirstOrDefault(x => x.Type == salePriceType);
            // A zero or negative price excludes the product, just like a missing price of the
            // requested type.
            if (availablePrice is null || availablePrice.Value <= default(decimal))
            {
                return null;
            }
            // Each item starts with quantity 1 and no discount. The weight flag is true only when
            // a unit with the same shortcut is marked as weight, so a null or unmatched list
            // yields false.
            return new()
            {
                ProductId = product.Id,
                No = no,
                Discount = false,
                DiscountValuePercent = 0,
                ProductName = product.Name,
                EANCode = defaultUnit.Barcodes?.FirstOrDefault(x => !string.IsNullOrEmpty(x)),
                ProductCode = product.Code,
                Price = availablePrice.Value,
                Quantity = 1,
                UnitOfMeasure = defaultUnit.Value,
                IsWeightUnitOfMeasure = unitOfMeasures?.FirstOrDefault(x => x.Shortcut == defaultUnit.Value)?.IsWeight == true,
                VatRate = product.VatRateId,
                VatRateCode = vatRate.Code,
                VatRateValue = vatRate.Value,
                SearchName = product.Name.RemoveDiacritics(),
                SearchCode = product.Code.RemoveDiacritics(),
                ProductType = product.Type,
                AmountToSale = product.AmountToSale
            };
        }

        var results = new List<ProductViewModel>();

        var counter = 0;
        foreach (var product in source)
        {
            // The counter is pre-incremented for every product, skipped ones included, so
            // numbering starts at 1 and can have gaps. If the second of three products is dropped,
            // the results carry No 1 and 3.
            var mappedProduct = MapSelector(product, ++counter);
            if (mappedProduct != null)
            {
                results.Add(mappedProduct);
            }
        }
        return results;
    }
}
