using Bunit;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.UI.Components;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Common.UI.Layouts;
using Lorvomex.Detal.Server.Application.Features.Common.Responses;
using Lorvomex.Detal.Server.Application.Features.Products.Responses;
using Lorvomex.Detal.Server.Shared.WellKnown;
using Xunit;
using static Lorvomex.Detal.Server.Application.Features.Products.Responses.RetrieveProductsQueryResponse;

namespace Lorvomex.Detal.Client.Tests.UI;

// Ekran sprzedaży (/MainPage): towary ze skanera przez zapytanie o kod kreskowy do serwera firmy na 127.0.0.1.
public class SellScreenTests : ScreenContext
{
    [Fact]
    public async Task Sell_screen_shows_the_scanned_products_positions_and_the_receipts_total()
    {
        await using var server = await Peer(s =>
        {
            s.MapGet("/api/VatRates", () => Results.Json(new RetrieveAllVatRatesQueryReponse([new() { Id = 1, Code = "A", Value = 23 }])));
            s.MapGet("/api/InventoryState/ByProduct/{id}", () => Results.Json(new RetrieveProductInventoryStateQueryResponse(new() { ForSale = 5 }, [])));
            s.MapGet("/api/Products/bybarcode/{code}", (string code) => Results.Json(new RetrieveProductsQueryResponse([new Product
            {
                Id = int.Parse(code[^2..]), Code = "T" + code, Name = "Towar " + code, VatRateId = 1, GroupId = 1, GroupActive = true,
                Prices = [new Price { Type = LorvomexEnums.SalePriceType.PriceA, Value = code.EndsWith('1') ? 12.34m : 1.50m }],
                Units = [new Unit { Id = Guid.NewGuid(), Value = "szt", Multiplier = 1, Barcodes = [code] }]
            }])));
        });
        var company = ctx.Services.GetRequiredService<ICurrentCompanyService>();
        (company.APIUri, company.SalePriceType, company.ClientNumber) = (new Uri(server.Urls.First()), LorvomexEnums.SalePriceType.PriceA, "K1");
        var screen = ctx.Render<MainLayout>();
        screen.WaitForAssertion(() => Assert.NotNull(screen.Find("#receiptProductList")), TimeSpan.FromSeconds(5));

        var scanner = ctx.Services.GetRequiredService<IBarcodeScannerService>();
        var total = () => screen.Find(".outcomeInfoCash").TextContent.Trim();
        foreach (var (code, expected, rows) in new[] { ("5900000000011", 12.34m, 1), ("5900000000011", 24.68m, 1), ("5900000000028", 26.18m, 2) })
        {
            await screen.InvokeAsync(() => scanner.BarcodeScanned(code));
            screen.WaitForAssertion(() => Assert.Equal((expected.ToString("n2") + " zł", rows), (total(), screen.FindComponents<SaleDocumentPosition>().Count)), TimeSpan.FromSeconds(5));
        }

        screen.WaitForAssertion(() => Assert.Equal([("1", "5900000000011", "2", 12.34m.ToString("n2")), ("2", "5900000000028", "1", 1.50m.ToString("n2"))],
            screen.FindComponents<SaleDocumentPosition>().Select(p => (p.Find(".product-no").TextContent, p.Find(".product-ean").TextContent,
                p.Find(".product-quantity-input input").GetAttribute("value"), p.Find(".product-price").TextContent))));
    }
}
