/*
 * Tests the receipt domain inside a real container. NewReceipt registers the business domain, with
 * fakes for cache, company, receipt queue, payment, printer and mapper, and resolves a
 * ReceiptDocument. Notifications published by the domain go through MediatR to Forward, which
 * passes them to the callbacks registered on Bus. Tests add products by barcode and check totals,
 * discounts, renumbering and refusals. They also check the IssueReceiptCommand that is captured in
 * sent when the receipt is queued.
 */
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.Application.Models.CacheEntities;
using Lorvomex.Detal.Common.Business;
using Lorvomex.Detal.Common.Business.Exceptions;
using Lorvomex.Detal.Common.Business.Receipt;
using Lorvomex.Detal.Common.Business.ValueObjects;
using Lorvomex.Detal.Server.Application.Features.Sales.Commands;
using Lorvomex.Detal.Server.Shared.CacheEntities;
using Lorvomex.Detal.Server.Shared.WellKnown;
using Xunit;

namespace Lorvomex.Detal.Client.Tests.Core;

public class ReceiptTests
{
    /// <summary>Event bus as the client has it: MediatR notifications handed to the registered callbacks.</summary>
    private class Bus : IEventBus
    {
        /// <summary>
        /// Holds Action&lt;T&gt; and Func&lt;T, Task&gt; callbacks in registration order. Forward
        /// tells the two kinds apart by their type.
        /// </summary>
        public readonly List<Delegate> Callbacks = new();
        public void Register<T>(Action<T> callback) where T : INotification => Callbacks.Add(callback);
        public void Register<T>(Func<T, Task> callback) where T : INotification => Callbacks.Add(callback);
        public void ClearCallbacks() => Callbacks.Clear();
        public void UnRegister<T>(Action<T> callback) where T : INotification => Callbacks.Remove(callback);
        public void UnRegister<T>(Func<T, Task> callback) where T : INotification => Callbacks.Remove(callback);
    }

    /// <summary>
    /// Registered as an open generic notification handler, so MediatR closes it over each
    /// notification type that is published.
    /// </summary>
    private class Forward<T>(Bus bus) : INotificationHandler<T> where T : INotification
    {
        public async Task Handle(T notification, CancellationToken cancellationToken)
        {
            // ToList takes a snapshot, so a callback that registers or unregisters during dispatch
            // does not change the list being enumerated.
            foreach (var callback in bus.Callbacks.ToList())
            {
                if (callback is Action<T> action) action(notification);
                if (callback is Func<T, Task> func) await func(notification);
            }
        }
    }

    private static readonly VatRate Vat23 = new() { Id = 1, Code = "A", Value = 23 };
    private static readonly VatRate Vat8 = new() { Id = 2, Code = "B", Value = 8 };
    /// <summary>
    /// Set by the EnqueueReceipt delegate when SendAsync queues the receipt.
    /// </summary>
    private IssueReceiptCommand? sent;

    private ReceiptDocument NewReceipt()
    {
        // Units are matched by shortcut: "szt" for pieces, and "kg", a weight unit with three
        // decimals, for the weighed-barcode test.
        var units = new List<UnitOfMeasure> { new() { Shortcut = "szt" }, new() { Shortcut = "kg", IsWeight = true, Converter = 1, DecimalsNumber = 3 } };
        var services = new ServiceCollection().AddLogging().AddBusinessDomain()
            .AddSingleton<Bus>().AddSingleton<IEventBus>(p => p.GetRequiredService<Bus>())
            .AddTransient(typeof(INotificationHandler<>), typeof(Forward<>))
            .AddSingleton(Fake<ICacheService>.Create(("GetUnitsOfMeasure", Task.FromResult<IReadOnlyList<UnitOfMeasure>>(units))))
            .AddSingleton(Fake<ICurrentCompanyService>.Create(("SalePriceType", LorvomexEnums.SalePriceType.PriceA)))
            .AddSingleton(Fake<IReceiptQueueService>.Create(("EnqueueReceipt", (Func<IssueReceiptCommand, Task<bool>>)(c => { sent = c; return Task.FromResult(true); }))))
            .AddSingleton(Fake<IPaymentService>.Create()).AddSingleton(Fake<IFiscalPrinterService>.Create())
            .AddSingleton(Fake<AutoMapper.IMapper>.Create());
        return services.BuildServiceProvider().GetRequiredService<ReceiptDocument>();
    }

    /// <summary>
    /// Each product has one price of type PriceA, matching the company's SalePriceType, and one
    /// unit whose only barcode is ean.
    /// </summary>
    private static Product NewProduct(string ean, decimal price, string unit = "szt", decimal multiplier = 1, int vatRateId = 1) => new()
    {
        Id = 7, Code = "T7", Name = "Towar", VatRateId = vatRateId,
        Prices = [new Product.Price { Type = LorvomexEnums.SalePriceType.PriceA, Value = price }],
        Units = [new Product.Unit { Id = Guid.NewGuid(), Value = unit, Multiplier = multiplier, Barcodes = [ean] }]
    };

    [Fact]
    public async Task AddingProductsSumsTheReceipt()
    {
        var receipt = NewReceipt();
        var first = await receipt.Positions.AddElement(NewProduct("590", 12.34m), Vat23, "590", 2);
        await receipt.Positions.AddElement(NewProduct("591", 1.50m), Vat23, "591", 1);

        // 12.34 × 2 = 24.68 gross on position 1, and rate 23 shows as 0.23 with code "A". Adding
        // 1.50 brings the receipt to 26.18.
        Assert.Equal((1, 24.68m, 0.23m, "A"), (first.No, first.ValueGross, first.VatRateValue, first.VatRateCode));
        Assert.Equal(26.18m, receipt.ValueGross);
    }

    [Fact]
    public async Task QuantityChangeAndRemovalRecalculateAndRenumber()
    {
        var receipt = NewReceipt();
        var first = await receipt.Positions.AddElement(NewProduct("590", 10m), Vat23, "590", 1);
        var second = await receipt.Positions.AddElement(NewProduct("591", 3m), Vat23, "591", 1);

        // Changing Quantity recalculates the receipt: 10 + 3 × 3 = 19.
        second.Quantity = 3;
        Assert.Equal(19m, receipt.ValueGross);

        // Removing position 1 renumbers the second position to 1 and leaves 3 × 3 = 9.
        await receipt.Positions.RemoveElement(first);
        Assert.Equal((1, 9m), (second.No, receipt.ValueGross));
    }

    [Fact]
    public async Task PositionDiscountIsClampedAndNeverTakesTheWholeValue()
    {
        var receipt = NewReceipt();
        var position = await receipt.Positions.AddElement(NewProduct("590", 10m), Vat23, "590", 1);

        // A discount of 150 % is clamped to 99 %: 10.00 × 0.99 = 9.90 off, leaving 0.10.
        position.ChangeDiscount(150);
        Assert.Equal((99, 9.90m, 0.10m), (position.DiscountValuePercent, position.DiscountValueGross, position.ValueGrossAfterDiscount));

        var cheap = await receipt.Positions.AddElement(NewProduct("591", 0.01m), Vat23, "591", 1);
        // 60 % of 0.01 is 0.006. The expected discount is 0, so the position keeps its value.
        cheap.ChangeDiscount(60);
        Assert.Equal(0m, cheap.DiscountValueGross); // 1 gr po rabacie nadal 1 gr
        // 0.10 + 0.01 = 0.11 gross. Only the first position's 9.90 counts as discount.
        Assert.Equal((0.11m, 9.90m), (receipt.ValueGross, receipt.DiscountValueGross));
    }

    [Fact]
    public async Task DocumentDiscountAndVatTotalsAreSentPerRate()
    {
        var receipt = NewReceipt();
        await receipt.Positions.AddElement(NewProduct("590", 0.99m), Vat23, "590", 1);
        await receipt.Positions.AddElement(NewProduct("591", 0.99m), Vat23, "591", 1);
        await receipt.Positions.AddElement(NewProduct("592", 0.99m), Vat23, "592", 1);
        await receipt.Positions.AddElement(NewProduct("593", 5m, vatRateId: 2), Vat8, "593", 1);
        // At 10 %, each 0.99 line becomes 0.89 (0.10 off), so the three give 2.67. The 5.00 line
        // becomes 4.50 (0.50 off). Gross is 7.17 and discount 0.80.
        foreach (var p in receipt.Positions) p.ChangeDiscount(10);
        receipt.ContractorIdentifier = "5260250274";
        // Prepares one cash payment for the whole gross value, checked below as 7.17.
        receipt.PrepareCashPayment();

        await receipt.SendAsync();

        Assert.Equal(7.17m, receipt.ValueGross);
        Assert.Equal(0.80m, receipt.DiscountValueGross);
        // The ten-digit identifier goes to Buyer.Nip and leaves Pesel null.
        Assert.Equal("5260250274", sent!.Buyer.Nip);
        Assert.Null(sent.Buyer.Pesel);
        Assert.Equal(7.17m, sent.ValueGross);
        // VAT liczony od sumy stawki: 23% od 2,67 = 0,50; 8% od 4,50 = 0,33
        Assert.Equal(0.50m, sent.Positions.Where(x => x.VatRateId == 1).Sum(x => x.ValueVat));
        // 0.50 + 0.33 = 0.83. Rounding each 0.89 line on its own would give 3 × 0.17 = 0.51 for
        // rate A instead of 0.50.
        Assert.Equal(0.83m, sent.ValueVat);
        // Net is derived from the other two: 7.17 − 0.83 = 6.34.
        Assert.Equal(sent.ValueGross - sent.ValueVat, sent.ValueNet);
        Assert.Equal((AppEnums.PaymentType.Cash, 7.17m), (sent.Payments.Single().PaymentType, sent.Payments.Single().PaymentValue));
    }

    [Fact]
    public void PeselIsElevenDigitsAndNipTen()
    {
        var receipt = NewReceipt();
        receipt.ContractorIdentifier = "44051401359";
        // An 11-digit identifier is read as a PESEL and yields no NIP.
        Assert.Equal(("44051401359", null), (receipt.GetPesel(), receipt.GetNip()));
    }

    [Fact]
    public async Task DomainRefusesWhatItCannotSell()
    {
        var receipt = NewReceipt();
        // Barcode "999" belongs to no unit of the product.
        await Assert.ThrowsAsync<MissingUnitException>(() => receipt.Positions.AddElement(NewProduct("590", 1m), Vat23, "999", 1));
        // A zero price counts as a missing price.
        await Assert.ThrowsAsync<MissingPriceException>(() => receipt.Positions.AddElement(NewProduct("590", 0m), Vat23, "590", 1));
        // A unit multiplier of 1.5 is not a whole number.
        await Assert.ThrowsAsync<NonIntegerConverterException>(() => receipt.Positions.AddElement(NewProduct("590", 1m, multiplier: 1.5m), Vat23, "590", 1));
        // A weight-type barcode on the piece unit "szt" is refused.
        await Assert.ThrowsAsync<BarCodeNotAssignToWeightUnitOfMeasure>(() =>
            receipt.Positions.AddElement(NewProduct("2012340", 1m), Vat23, "2012340", 1500m, AppEnums.EANCodeType.WEIGHT));
        // None of the refused additions leaves a position behind.
        Assert.Empty(receipt.Positions);
    }

    [Fact]
    public async Task WeighedBarcodeSetsQuantityFromGrams()
    {
        var receipt = NewReceipt();
        // The weight barcode quantity 1250 is in grams, giving 1.250 kg × 20 = 25.
        var position = await receipt.Positions.AddElement(NewProduct("2012340", 20m, "kg"), Vat23, "2012340", 1250m, AppEnums.EANCodeType.WEIGHT);
        Assert.Equal((1.250m, 25m, true), (position.Quantity, receipt.ValueGross, position.IsWeightPosition));
    }
}
