/*
 * Builds a sale-document Position from incoming position data, using VAT rates and settings from
 * the common cache and a product read from the repository. The price type is resolved first
 * because the product is fetched with it. From the product it derives the record quantity, the
 * gross sale price and the price per user unit, and it cleans the product name. The gross price
 * and the net, VAT and gross values are taken from the input unchanged.
 */
using Lorvomex.Detal.Server.Domain.Sales.Business;
using Lorvomex.Detal.Server.Domain.Sales.Business.Values;
using Lorvomex.Detal.Server.Domain.Sales.Ports;
using Lorvomex.Detal.Server.Domain.Sales.Repository;
using Lorvomex.Detal.Server.Infrastructure.Cache;
using Lorvomex.Detal.Server.Shared.Abstractions;
using Lorvomex.Detal.Server.Shared.Utilty;
using Lorvomex.Detal.Server.Shared.WellKnown;
using static Lorvomex.Detal.Server.Shared.WellKnown.LorvomexEnums;
using System.Text.RegularExpressions;

namespace Lorvomex.Detal.Server.Infrastructure.Adapters;

public class SalePositionFactory : ISalePositionFactory
{
    private readonly ICommonCache commonCache;
    private readonly ISaleDocumentRepository saleDocumentRepository;
    public SalePositionFactory(ICommonCache commonCache, ISaleDocumentRepository saleDocumentRepository)
    {
        this.commonCache = commonCache;
        this.saleDocumentRepository = saleDocumentRepository;
    }

    public async Task<Position> CreateForSaleDocument(PositionData position)
    {
        var vatRates = await commonCache.GetVatRates();
        // First throws when no cached VAT rate has the position's VatRateId.
        var vatRate = vatRates.Where(x => x.Id == position.VatRateId).Select(x => new SaleVatRate { Id = x.Id, Value = x.Value }).First();
        // Falls back to SALE_PRICE_EMPLOYEE when settings are missing or GetSalePriceType yields
        // null.
        var priceType = (await commonCache.GetSettings())?.GetSalePriceType(ConstWords.SALE_PRICE_EMPLOYEE) ?? ConstWords.SALE_PRICE_EMPLOYEE;

        var product = await saleDocumentRepository.RetrieveProductAsync(position.ProductId, priceType);

        // Converts the user quantity from the user unit into the product's record unit, using the
        // two additional units and their ratios.
        var recordQuantity = Calculator.RecordQuantity(userQuantity: position.UserQuantity, userUnit: position.UserUnit,
            recordUnit: AdditionalUnit.Record(product.RecordUnit),
            additional1Unit: new AdditionalUnit(product.Additional1Unit, product.RatioOfAdditional1Unit),
            additional2Unit: new AdditionalUnit(product.Additional2Unit, product.RatioOfAdditional2Unit));

        decimal salePriceGross;
        // A gross price is only rounded, a net price is grossed up with the VAT rate's value, and
        // any other price kind throws NotSupportedException.
        switch (product.SalePriceKind)
        {
            case PriceKind.Gross:
                salePriceGross = Calculator.RoundPrice(product.SalePrice);
                break;
            case PriceKind.Net:
                salePriceGross = Calculator.GrossPrice(product.SalePrice, vatRate.Value);
                break;
            default:
                throw new NotSupportedException();
        }

        // Expresses the gross sale price per user unit, using the same unit set as the quantity
        // conversion.
        var userPrice = Calculator.UserPrice(salePriceGross, userUnit: position.UserUnit,
            recordUnit: AdditionalUnit.Record(product.RecordUnit),
            additional1Unit: new AdditionalUnit(product.Additional1Unit, product.RatioOfAdditional1Unit),
            additional2Unit: new AdditionalUnit(product.Additional2Unit, product.RatioOfAdditional2Unit));
        // The character class also matches '|', so runs of tabs, line breaks, NUL and pipe
        // characters each collapse to a single space.
        var cleanName = Regex.Replace(product.Name, @"[\t|\n|\r|\0]+", " ");

        // Both net-price arguments are passed as 0m, and the JPK_V7, CN and PKWiU codes are copied
        // from the product.
        return new Position(position.Guid, position.No,
            position.ProductId, cleanName, position.UserQuantity, recordQuantity,
            position.UserUnit, product.RecordUnit, vatRate.Id, 0m,
            position.PriceGross, product.BasePrice, SalePriceNet: 0m,
            userPrice, position.ValueNet, position.ValueVat, position.ValueGross,
            product.JPK_V7, product.CN, product.PKWiU);
    }
}
