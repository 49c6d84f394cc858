/*
 * Holds the ordered lines of one receipt document and builds new lines from catalogue products.
 * Initialize must attach the document before lines are added or removed, since every line and
 * every added or removed event gets it. The product overloads resolve the unit from the barcode,
 * look up the cached unit of measure and pick the price for the company's sale price type. They
 * then fill a factory-created position and hand it to the plain AddElement, which numbers, stores
 * and announces it. Removed lines that have an Id are kept until YieldRemovedElements drains them.
 */
using MediatR;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.Business.Events;
using Lorvomex.Detal.Common.Business.ValueObjects;
using Lorvomex.Detal.Server.Shared.CacheEntities;
using System.Collections;
using System.Linq;
using Lorvomex.Detal.Common.Application.Models.CacheEntities;
using Lorvomex.Detal.Common.Business.Exceptions;
using Lorvomex.Detal.Server.Shared.Utilty;
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Common.Business.Receipt;

public class ReceiptPositionList : IReceiptPositionList, IEnumerable<ReceiptPosition>, IEnumerable
{
    private readonly IMediator mediator;
    private readonly IDomainObjectFactory domainObjectFactory;
    private readonly ICurrentCompanyService currentCompanyService;
    private readonly ICacheService cacheService;
    private readonly List<ReceiptPosition> elements = new();
    /// <summary>
    /// Removed lines that have an Id, waiting for YieldRemovedElements.
    /// </summary>
    private readonly List<ReceiptPosition> removedElements = new();

    public ReceiptPositionList(IMediator mediator, IDomainObjectFactory domainObjectFactory, ICurrentCompanyService currentCompanyService, ICacheService cacheService)
    {
        this.mediator = mediator;
        this.domainObjectFactory = domainObjectFactory;
        this.currentCompanyService = currentCompanyService;
        this.cacheService = cacheService;
    }

    private ReceiptDocument? parent;

    internal ReceiptPositionList Initialize(ReceiptDocument parent)
    {
        this.parent = parent;
        return this;
    }

    public async Task<ReceiptPosition> AddElement(ReceiptPosition position)
    {
        position.Initialize(parent!);
        // Numbers are 1-based and follow list order; for example, adding to a list of 3 lines
        // gives No 4.
        position.No = elements.Count + 1;
        elements.Add(position);
        await mediator.Publish(new ReceiptPositionAddedEvent(parent!, position));
        return position;
    }

    public async Task<ReceiptPosition> AddElement(Product product, VatRate vatRate, string ean, int quantity, Product.Unit? unitOfMeasure = null)
    {
        var position = domainObjectFactory.Create<ReceiptPosition>();

        // With no explicit unit, the first product unit whose barcodes contain the EAN is used.
        unitOfMeasure ??= product.Units.FirstOrDefault(x => x.Barcodes.Any(b => b == ean));
        if (unitOfMeasure == null)
        {
            throw new MissingUnitException();
        }
        // Cached units are matched by Shortcut against the unit's Value. The result may be null,
        // which the code treats as a non-weight unit.
        var cacheUoM = (await cacheService.GetUnitsOfMeasure()).FirstOrDefault(x => x.Shortcut == unitOfMeasure.Value);
        
        var selectedPrice = currentCompanyService.SalePriceType;
        // A missing price for the selected type counts as 0, so it ends in MissingPriceException.
        var price = Calculator.RoundValue(product.Prices
            .FirstOrDefault(x => x.Type == selectedPrice)?.Value ?? 0.00M);

        if (price <= 0.00M)
        {
            throw new MissingPriceException();
        }

        position.UnitOfMeasure = unitOfMeasure.Value;
        position.ProductName = product.Name;
        position.FiscalName = !string.IsNullOrWhiteSpace(product.FiscalName) ? product.FiscalName : product.Name;
        position.EANCode = ean;
        // Multiplier is assigned only for non-EVIDENTIAL units. Non-weight units must have a whole
        // multiplier: 2.5 throws, 6 passes.
        if (unitOfMeasure.Id != UnitOfMeasurement.EVIDENTIAL)
        {
            position.Multiplier = unitOfMeasure.Multiplier;
            if (cacheUoM is not { IsWeight: true })
            {
                if (position.Multiplier - Math.Floor(position.Multiplier) != 0)
                {
                    throw new NonIntegerConverterException(
                        $"Towar ma niepoprawny przelicznik {position.Multiplier:n2}. Obsługiwane są tylko typy całkowitoliczbowe.");
                }
            }
        }
        // A unit price is scaled by the multiplier unless it is 0. For example, 3.00 with
        // multiplier 6 gives 18.00.
        position.Price = position.Multiplier == 0 ? price : Calculator.RoundValue(price * position.Multiplier);
        position.ProductCode = product.Code;
        position.ProductId = product.Id;
        position.ProductType = product.Type;
        position.VatRate = product.VatRateId;
        // The rate is stored as a fraction, so 23 becomes 0.23.
        position.VatRateValue = vatRate.Value / 100M;
        position.VatRateCode = vatRate.Code;
        // Quantity is set last because its setter recalculates using Price and VatRateCode. These
        // recalculations publish change events before the line is attached, so the document is
        // null.
        position.Quantity = quantity;

        // Weight details are copied only when the cached unit is a weight unit.
        if (cacheUoM is { IsWeight: true })
        {
            position.IsWeightPosition = true;
            position.WeightKgConverter = cacheUoM.Converter;
            position.DecimalsNumber = cacheUoM.DecimalsNumber;
        }

        await AddElement(position);

        return position;
    }

    /// <summary>
    /// Builds a line from a weight barcode whose embedded value is either a price or a weight. Only
    /// weight units are accepted.
    /// </summary>
    public async Task<ReceiptPosition> AddElement(Product product, VatRate vatRate, string ean, decimal value, AppEnums.EANCodeType type, Product.Unit? unitOfMeasure = null)
    {
        var position = domainObjectFactory.Create<ReceiptPosition>();

        unitOfMeasure ??= product.Units.FirstOrDefault(x => x.Barcodes.Any(b => b == ean));
        if (unitOfMeasure == null)
        {
            throw new MissingUnitException();
        }

        var cacheUoM = (await cacheService.GetUnitsOfMeasure()).FirstOrDefault(x => x.Shortcut == unitOfMeasure.Value);
        
        if (cacheUoM is not {IsWeight: true})
        {
            throw new BarCodeNotAssignToWeightUnitOfMeasure("Kod paskowy nie jest przypisany do wagowej jednostki miary");
        }


        var selectedPrice = currentCompanyService.SalePriceType;
        var price = Calculator.RoundValue(product.Prices
            .FirstOrDefault(x => x.Type == selectedPrice)?.Value ?? 0.00M);

        if (price <= 0.00M)
        {
            throw new MissingPriceException();
        }

        position.UnitOfMeasure = unitOfMeasure.Value;
        position.ProductName = product.Name;
        position.FiscalName = !string.IsNullOrWhiteSpace(product.FiscalName) ? product.FiscalName : product.Name;
        position.EANCode = ean;

        if (unitOfMeasure.Id != UnitOfMeasurement.EVIDENTIAL)
        {
            position.Multiplier = unitOfMeasure.Multiplier;
            if (cacheUoM is not { IsWeight: true })
            {
                if (position.Multiplier - Math.Floor(position.Multiplier) != 0)
                {
                    throw new NonIntegerConverterException(
                        $"Towar ma niepoprawny przelicznik {position.Multiplier:n2}. Obsługiwane są tylko typy całkowitoliczbowe.");
                }

            }
        }
        
        position.Price = position.Multiplier == 0 ? price : Calculator.RoundValue(price * position.Multiplier);

        position.ProductCode = product.Code;
        position.ProductId = product.Id;
        position.ProductType = product.Type;
        position.VatRate = product.VatRateId;
        position.VatRateValue = vatRate.Value / 100M;
        position.VatRateCode = vatRate.Code;

        switch (type)
        {
            case AppEnums.EANCodeType.PRICE:
                // The value is read in hundredths of the currency. For example, 1250 with Price
                // 25.00 gives 12.50 / 25.00 = 0.5, rounded to the unit's DecimalsNumber.
                var result = (value / 100 / position.Price);
                position.Quantity = Math.Round(result, cacheUoM.DecimalsNumber);
                break;
            case AppEnums.EANCodeType.WEIGHT:
                // The value is read in thousandths and scaled by the unit's Converter. For
                // example, 750 with Converter 1 gives 0.75.
                var result2 = (value / 1000 * cacheUoM.Converter);
                position.Quantity = Math.Round(result2, cacheUoM.DecimalsNumber);
                break;
        }

        // Any other code type leaves Quantity unset here.
        position.IsWeightPosition = true;
        position.WeightKgConverter = cacheUoM.Converter;
        position.DecimalsNumber = cacheUoM.DecimalsNumber;

        await AddElement(position);

        return position;
    }

    public async Task RemoveElement(ReceiptPosition position)
    {
        // Disown clears the line's document before removal. The event then carries the list's
        // document, and handlers still see the old numbering.
        elements.Remove(position.Disown());
        await mediator.Publish(new ReceiptPositionRemovedEvent(parent!, position));
        for (int i = 0; i < elements.Count; i++) elements[i].No = i + 1;
        // Only lines with an Id value are remembered as removed.
        if (position.Id.HasValue) removedElements.Add(position);
    }

    /// <summary>
    /// Deferred iterator: the list is cleared only after a full enumeration. Stopping early or
    /// never enumerating keeps the entries.
    /// </summary>
    public IEnumerable<ReceiptPosition> YieldRemovedElements()
    {
        foreach (var element in removedElements)
            yield return element;
        removedElements.Clear();
    }

    /// <summary>
    /// Enumerates the live list; adding or removing lines during enumeration makes List throw
    /// InvalidOperationException.
    /// </summary>
    IEnumerator<ReceiptPosition> IEnumerable<ReceiptPosition>.GetEnumerator() => elements.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => elements.GetEnumerator();

}
