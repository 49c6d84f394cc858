using Bunit;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.UI.Components.Collections;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Common.UI.Layouts;
using Lorvomex.Detal.Common.UI.Models;
using Lorvomex.Detal.Common.UI.Pages.SubPages;
using Lorvomex.Detal.Common.UI.ViewModels;
using Lorvomex.Detal.Server.Application.Features.Common.Responses;
using Lorvomex.Detal.Server.Application.Features.Sales.Commands;
using Lorvomex.Detal.Server.Application.Features.Sales.Responses;
using Xunit;
using static Lorvomex.Detal.Server.Shared.WellKnown.AppEnums;
using static Lorvomex.Detal.Server.Shared.WellKnown.LorvomexEnums;

namespace Lorvomex.Detal.Client.Tests.UI;

// Zwrot z listy dokumentów sprzedaży (/MainPage): zwrot częściowy, korekta na serwerze firmy na 127.0.0.1.
public class ReturnTests : ScreenContext
{
    [Fact]
    public async Task Return_button_of_a_listed_document_issues_a_partial_correction_refunded_in_cash()
    {
        var corrections = new List<IssueSaleDocumentCorrectionCommand>();
        await using var server = await Peer(s =>
        {
            s.MapGet("/api/VatRates", () => Results.Json(new RetrieveAllVatRatesQueryReponse([new() { Id = 1, Code = "A", Value = 23 }])));
            s.MapGet("/api/SaleDocuments", () => Results.Json(new RetrieveAllSaleDocumentsQueryResponse([new() { Id = 7, Code = "PA/7/2025", IssueDate = DateTime.Today, GrossValue = 15m }])));
            s.MapGet("/api/SaleDocuments/{id:int}", (int id) => Results.Json(new RetrieveSaleByIdQueryResponse(
                [Position(71, 1, 2m), Position(72, 2, 1m)]) { Id = id, DocumentNumber = "PA/7/2025", IssueDate = DateTime.Today, GrossValue = 15m }));
            s.MapGet("/api/SaleDocuments/VerificationInfo", () => Results.Json(new RetrieveVerificationInfoForSaleDocumentCorrectionQueryResponse(false, false, 1, 1, false, false, 2, 2)));
            s.MapGet("/api/SaleDocuments/CorrectionReasons", () => Results.Json(new RetrieveAllCorrectionReasonQueryResponse([new() { Id = 1, Name = "Reklamacja", Shortcut = "REKL" }])));
            s.MapPost("/api/SaleDocuments/Correction/VerifyWithdrawal", () => Results.Ok());
            s.MapPost("/api/SaleDocuments/Correction", (IssueSaleDocumentCorrectionCommand command) =>
            {
                corrections.Add(command);
                return Results.Json(new IssueSaleDocumentCorrectionCommandResponse(7, 8, 5m));
            });
        });
        var company = ctx.Services.GetRequiredService<ICurrentCompanyService>();
        (company.APIUri, company.SalePriceType, company.ClientNumber) = (new Uri(server.Urls.First()), SalePriceType.PriceA, "K1");
        var screen = ctx.Render<MainLayout>();
        screen.WaitForAssertion(() => Assert.NotNull(screen.Find("#receiptProductList")), TimeSpan.FromSeconds(5));
        await screen.InvokeAsync(() => ctx.Services.GetRequiredService<INavigationService>().Navigate(ApplicationPage.SaleDocuments));

        // Przycisk zwrotu dokumentu z listy, potem rodzaj zwrotu: częściowy.
        screen.WaitForAssertion(() => Assert.Single(screen.FindComponents<SaleDocumentistPosition>()), TimeSpan.FromSeconds(5));
        screen.FindComponent<SaleDocumentistPosition>().Find("button").Click();
        dialogs.WaitForAssertion(() => Assert.Contains("Rodzaj zwrotu", dialogs.Markup), TimeSpan.FromSeconds(5));
        dialogs.FindAll("button").Single(b => b.TextContent.Contains("Zwrot częściowy")).Click();

        // Jedna sztuka pierwszej z dwóch pozycji, powód zwrotu i zatwierdzenie.
        screen.WaitForAssertion(() => Assert.Equal(2, screen.FindComponents<PartialReturnSaleDocumentListPosition>().Count), TimeSpan.FromSeconds(5));
        screen.FindComponents<PartialReturnSaleDocumentListPosition>()[0].Find(".increment-button").Click();
        var page = screen.FindComponent<PartialReturn>();
        var reason = page.FindComponent<MudSelect<CorrectionReasonsViewModel>>();
        await page.InvokeAsync(() => reason.Instance.ValueChanged.InvokeAsync(Assert.Single(page.Instance.CorrectionReasons)));
        page.FindAll("button").Single(b => b.TextContent.Contains("Zatwierdź")).Click();

        // Zwrot gotówką.
        dialogs.WaitForAssertion(() => Assert.NotNull(dialogs.FindComponent<MudSelect<RefundType>>()), TimeSpan.FromSeconds(5));
        var refund = dialogs.FindComponent<MudSelect<RefundType>>();
        await dialogs.InvokeAsync(() => refund.Instance.ValueChanged.InvokeAsync(RefundType.Cash));
        dialogs.FindAll("button").Single(b => b.TextContent.Trim() == "Tak").Click();

        dialogs.WaitForAssertion(() => Assert.Contains("Pomyślnie wystawiono korektę dla dokumentu PA/7/2025", dialogs.Markup), TimeSpan.FromSeconds(5));
        var correction = Assert.Single(corrections);
        Assert.Equal((7, RefundType.Cash, "REKL"), (correction.SaleDocumentId, correction.RefundType, correction.CorrectionReason));
        Assert.Equal([(71, 1m)], correction.Positions.Select(p => (p.SourcePositionId, p.ReturnQuantity)));
    }

    private static RetrieveSaleByIdQueryResponse.Position Position(int id, int no, decimal quantity) => new()
    {
        Id = id, No = no, Code = "T" + no, Quantity = quantity, RecordQuantity = quantity, Unit = "szt", RecordUnit = "szt",
        PriceValuePln = 5m, GrossValue = quantity * 5m, ProductType = ProductType.SaleItem
    };
}
