/*
 * Turns a scanned sale on the main layout into either an invoice or a warehouse (WZ) document, for
 * a buyer found by tax number on a loopback company server. The Server peer answers the catalogue
 * lookups and the buyer lookup. Each write endpoint (invoice, fiscalize, warehouse document)
 * pushes what it received onto a shared queue, so the tests can check both the content and the
 * order of calls. Sale configures the company, renders the layout, scans barcodes one at a time
 * and enters the buyer's tax number. The invoice test also runs an emulated fiscal printer and
 * checks that the printed number comes back as fiscalization.
 */
using System.Collections.Concurrent;
using Bunit;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.Application.Models;
using Lorvomex.Detal.Common.UI.Components;
using Lorvomex.Detal.Common.UI.Components.Drawer;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Common.UI.Layouts;
using Lorvomex.Detal.Server.Application.Features.Common.Responses;
using Lorvomex.Detal.Server.Application.Features.Contractors.Responses;
using Lorvomex.Detal.Server.Application.Features.Products.Responses;
using Lorvomex.Detal.Server.Application.Features.Sales.Commands;
using Lorvomex.Detal.Server.Application.Features.Sales.Responses;
using Lorvomex.Detal.Server.Application.Features.WarehouseDocuments.Commands;
using Lorvomex.Detal.Server.Shared.WellKnown;
using zaltelin.Fiscalization.Abstractions.Enums;
using Xunit;
using Lorvomex.Detal.Client.Tests.Infrastructure;
using static Lorvomex.Detal.Client.Tests.Infrastructure.DevicePeer;
using static Lorvomex.Detal.Server.Application.Features.Products.Responses.RetrieveProductsQueryResponse;

namespace Lorvomex.Detal.Client.Tests.UI;

// Zamiana sprzedaży (/MainPage) na fakturę i na WZ dla kontrahenta znalezionego po NIP na serwerze firmy na 127.0.0.1.
public class DocumentConversionTests : ScreenContext
{
    /// <summary>
    /// The last two digits of each barcode become the product Id at the barcodes endpoint: Goods
    /// gives 11 and Service gives 28. Nip is echoed back as the contractor's tax number.
    /// </summary>
    private const string Goods = "5900000000011", Service = "5900000000028", Nip = "1234563218";
    /// <summary>
    /// Endpoint handlers run on server threads while the test thread reads, so a concurrent queue
    /// is used. Enqueue order records the order of server calls.
    /// </summary>
    private readonly ConcurrentQueue<object> received = new();

    // Serwer firmy: towar za 500 zł i usługa, kontrahent po NIP, wystawienie faktury, jej fiskalizacja i WZ.
    private Task<WebApplication> Server() => Peer(s =>
    {
        // Every product refers to VatRateId 1, so this single rate with code A must exist for
        // positions to be priced.
        s.MapGet("/api/VatRates", () => Results.Json(new RetrieveAllVatRatesQueryReponse([new() { Id = 1, Code = "A", Value = 23 }])));
        // Any product id reports five units for sale.
        s.MapGet("/api/InventoryState/ByProduct/{id}", () => Results.Json(new RetrieveProductInventoryStateQueryResponse(new() { ForSale = 5 }, [])));
        s.MapGet("/api/Products/bybarcode/{code}", (string code) => Results.Json(new RetrieveProductsQueryResponse([new Product
        {
            // For barcode Goods, "...11" becomes Id 11, an Article priced 500 under PriceA. Any
            // other barcode, such as Service "...28", becomes Id 28, a Service priced 50. Each
            // product has one unit with multiplier 1 that lists its own barcode, so a scan
            // resolves to that unit.
            Id = int.Parse(code[^2..]), Code = "T" + code, Name = code == Goods ? "Rower" : "Montaż", VatRateId = 1, GroupId = 1, GroupActive = true,
            Type = code == Goods ? LorvomexEnums.ProductType.Article : LorvomexEnums.ProductType.Service,
            Prices = [new Price { Type = LorvomexEnums.SalePriceType.PriceA, Value = code == Goods ? 500m : 50m }],
            Units = [new Unit { Id = Guid.NewGuid(), Value = "szt", Multiplier = 1, Barcodes = [code] }]
        }])));
        // Whatever tax number is requested, the same contractor comes back with Id 42 and the
        // requested number.
        s.MapGet("/api/Contractors/ByNip/{nip}", (string nip) => Results.Json(new RetrieveContractorsFromLorvomexQueryResponse(
            [new ContractorResponse { Id = 42, Code = "FIRMA", Name = "Firma Sp. z o.o.", FirstName = "", Surname = "", Nip = nip }])));
        s.MapPost("/api/Invoices", (IssueInvoiceCommand c) =>
        {
            received.Enqueue(c);
            // Echoes each sent position back with its guid, quantity and values, and names every
            // one "Rower". It returns invoice Id 7 and the number that the printer frames must
            // later contain.
            return Results.Json(new IssueInvoiceCommandResponse([.. c.Positions.Select(p => new IssueInvoiceCommandResponse.Position
            {
                Guid = p.Guid, Description = "Rower", Quantity = p.UserQuantity, PriceValue = p.PriceGross, GrossValue = p.ValueGross, VatRateId = p.VatRateId
            })]) { Id = 7, DocumentNumber = "FV/1/2026" });
        });
        // Records the invoice id from the route together with the command, so the test can tell
        // the fiscalization apart from the issue.
        s.MapPatch("/api/Invoices/{id}/Fiscalize", (int id, FiscalizeInvoiceCommand c) => { received.Enqueue((id, c)); return Results.NoContent(); });
        s.MapPost("/api/WarehouseDocuments", (IssueWarehouseDocumentCommand c) =>
        {
            received.Enqueue(c);
            // The returned number is the one the success dialog must show in the WZ test.
            return Results.Json(new IssueWarehouseDocumentCommandResponse(9, "WZ/1/2026"));
        });
    });

    // Ekran sprzedaży (firma wystawia też WZ) z zeskanowanymi towarami i NIP-em nabywcy wpisanym w szufladzie.
    private async Task<IRenderedComponent<MainLayout>> Sale(WebApplication server, params string[] codes)
    {
        // The price type matches the only price the products carry. The company values are set
        // before rendering so the layout picks them up.
        var company = ctx.Services.GetRequiredService<ICurrentCompanyService>();
        (company.APIUri, company.SalePriceType, company.ClientNumber, company.CompanyId, company.AllowIssuingWarehouseDocumentWithoutSaleDocument)
            = (new Uri(server.Urls.First()), LorvomexEnums.SalePriceType.PriceA, "K1", 1, true);
        var screen = ctx.Render<MainLayout>();
        // Scanning starts only after the product list exists, so scanned items have somewhere to
        // appear.
        screen.WaitForElement("#receiptProductList", TimeSpan.FromSeconds(5));
        var scanner = ctx.Services.GetRequiredService<IBarcodeScannerService>();
        foreach (var code in codes)
        {
            // Each scan runs on the renderer's dispatcher. The wait for a position with that
            // barcode keeps the scans strictly sequential.
            await screen.InvokeAsync(() => scanner.BarcodeScanned(code));
            screen.WaitForAssertion(() => Assert.Contains(screen.FindComponents<SaleDocumentPosition>(), p => p.Find(".product-ean").TextContent == code), TimeSpan.FromSeconds(5));
        }

        screen.FindAll("button").Single(b => b.TextContent.Contains("Dodaj NIP/PESEL")).Click();
        var drawer = screen.FindComponent<AddNIPToReceipt>();
        // The tax number field is a numeric field bound to a string. Its value is set through
        // ValueChanged, as typing would set it.
        await drawer.InvokeAsync(() => drawer.FindComponent<MudNumericField<string>>().Instance.ValueChanged.InvokeAsync(Nip));
        drawer.FindAll("button").Single(b => b.TextContent.Contains("Zatwierdź")).Click();
        screen.WaitForAssertion(() => Assert.Contains("NIP: " + Nip, screen.Markup), TimeSpan.FromSeconds(5));
        return screen;
    }

    // Kliknięcie przycisku okna dialogowego, gdy się pojawi.
    private void Press(string text) => dialogs.WaitForAssertion(
        () => dialogs.FindAll("button").Last(b => b.TextContent.Trim() == text).Click(), TimeSpan.FromSeconds(5));

    [Fact]
    public async Task Sale_turned_into_an_invoice_is_issued_printed_on_the_printer_and_marked_fiscalized()
    {
        // The emulated printer lives for the whole test; its port goes into the saved
        // configuration below.
        using var printer = DevicePeer.Printer(Protocol.Posnet);
        await using var server = await Server();
        var screen = await Sale(server, Goods);
        // Drukarka skonfigurowana w ustawieniach stanowiska: po połączeniu sprzedaż gotówkowa jest dostępna.
        await ctx.Services.GetRequiredService<IFiscalPrinterConfigurationService>().SaveConfigurationAsync(new FiscalPrinterSettingsModel
        {
            Protocol = Protocol.Posnet, PrinterIP = "127.0.0.1", PrinterPort = printer.Port, PageCoding = PageCoding.DrukarkaWindows1250,
            LocalInterfaceId = await LocalInterfaceId(ctx.Services.GetRequiredService<MediatR.IMediator>())
        });
        // The cash button is enabled only after the client has connected to the configured
        // printer, so clicking earlier would do nothing.
        screen.WaitForAssertion(() => Assert.False(screen.Find("#sell-cash-button").HasAttribute("disabled")), TimeSpan.FromSeconds(5));

        // Paragon z NIP na ponad 450 zł: zamiana na fakturę, wybór kontrahenta i zapłata gotówką.
        screen.Find("#sell-cash-button").Click();
        Press("Zamień na fakturę");
        Press("Wybierz");
        Press("Pełna kwota");
        Press("Przyjmij płatność");

        // Two writes are expected: the invoice first, then its fiscalization. The wait allows up
        // to ten seconds for printing to finish.
        screen.WaitForAssertion(() => Assert.Equal(2, received.Count), TimeSpan.FromSeconds(10));
        var invoice = Assert.IsType<IssueInvoiceCommand>(received.First());
        // Buyer 42 comes from the tax-number lookup. The gross value of 500 is one goods unit at
        // PriceA, paid as a single cash payment.
        Assert.Equal((42, 500m, AppEnums.PaymentType.Cash), (invoice.Buyer!.Id, invoice.ValueGross, Assert.Single(invoice.Payments).PaymentType));
        // The printer must receive the invoice number issued by the server and the buyer from the
        // lookup. Nothing printed uses client-side numbering.
        Assert.Contains(printer.Requests, f => f.Contains("trfvnumber\tnbFV/1/2026\t"));
        Assert.Contains(printer.Requests, f => f.Contains("trfvbuyer\tnaFirma Sp. z o.o.\tni" + Nip + "\t"));
        Assert.Contains(printer.Requests, f => f.Contains("trline\tnaRower A\tvt0\tpr50000\t"));
        // The fiscalization targets invoice 7 from the issue response. The fiscal number and
        // printer number it carries must be 123 and ABC12345678.
        var (id, fiscalized) = Assert.IsType<(int, FiscalizeInvoiceCommand)>(received.Last());
        Assert.Equal((7, 123, "ABC12345678"), (id, fiscalized.FiscalNumber, fiscalized.FiscalPrinterNumber));
        // After success the sale is cleared, so no positions remain on the screen.
        screen.WaitForAssertion(() => Assert.Empty(screen.FindComponents<SaleDocumentPosition>()), TimeSpan.FromSeconds(5));
    }

    [Fact]
    public async Task Sale_turned_into_a_warehouse_document_is_sent_without_its_service_positions()
    {
        await using var server = await Server();
        var screen = await Sale(server, Goods, Service);

        // Opens the conversion options, from which WZ is chosen and then the buyer confirmed.
        screen.Find("button.deleteNIPButton.optionButtons").Click();
        Press("WZ");
        Press("Wybierz");
        dialogs.WaitForAssertion(() => Assert.Contains("Pozycje usługowe nie mogą znajdować się na dokumencie WZ i zostaną usunięte.", dialogs.Find("#dialog-text").TextContent), TimeSpan.FromSeconds(5));
        Press("OK");
        screen.WaitForElement("#sell-issue-warehouse-document-button", TimeSpan.FromSeconds(5));
        // Only the goods barcode remains after the service position is removed, and the screen
        // switches to the warehouse-document button.
        Assert.Equal([Goods], screen.FindComponents<SaleDocumentPosition>().Select(p => p.Find(".product-ean").TextContent));
        Assert.Contains("WZ: " + Nip, screen.Markup);

        screen.Find("#sell-issue-warehouse-document-button").Click();

        dialogs.WaitForAssertion(() => Assert.Contains("Wystawiono dokument WZ: WZ/1/2026", dialogs.Find("#dialog-text").TextContent), TimeSpan.FromSeconds(5));
        // Single proves no invoice was issued; the warehouse document is the only write.
        var document = Assert.IsType<IssueWarehouseDocumentCommand>(Assert.Single(received));
        // Buyer 42 from the lookup, product Id 11 from the goods barcode suffix, and quantity 1
        // from a single scan.
        Assert.Equal((42, 11, 1m), (document.Buyer.Id, Assert.Single(document.Positions).ProductId, document.Positions[0].UserQuantity));
    }
}
