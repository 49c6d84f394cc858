using Bunit;
using MediatR;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Lorvomex.Detal.Common.Application.Features.Companies.Commands;
using Lorvomex.Detal.Common.Application.Features.Companies.Queries;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.UI.Components;
using Lorvomex.Detal.Common.UI.Icons;
using Lorvomex.Detal.Common.UI.Layouts;
using Lorvomex.Detal.Common.UI.Pages.SubPages;
using Lorvomex.Detal.Common.UI.ViewModels;
using Lorvomex.Detal.Server.Application.Features.Common.Responses;
using Lorvomex.Detal.Server.Application.Features.Products.Responses;
using Lorvomex.Detal.Server.Shared.WellKnown;
using Xunit;

namespace Lorvomex.Detal.Client.Tests.UI;

// Zakładka "Dokumentacja" szczegółów towaru i kopiowanie firmy z listy firm.
public class ProductAndCompanyTests : ScreenContext
{
    [Fact]
    public async Task Documentation_tab_lists_the_products_attachments_and_a_click_asks_the_server_for_the_attachment()
    {
        var asked = new List<string>();
        await using var server = await Peer(s =>
        {
            s.MapGet("/api/VatRates", () => Results.Json(new RetrieveAllVatRatesQueryReponse([new() { Id = 1, Code = "A", Value = 23 }])));
            s.MapGet("/api/Products/5/WithAttachments", () => Results.Json(new RetrieveProductWithAttachmentsQueryResponse
            {
                Id = 5, Name = "Wiertarka", VatRateId = 1,
                Prices = [new RetrieveProductQueryResponse.Price { Type = LorvomexEnums.SalePriceType.PriceA, Value = 199m }],
                Attachments = [new() { Id = 7, Name = "Instrukcja.pdf", Description = "Instrukcja obsługi", FileSize = 1.5m }]
            }));
            // Brak treści załącznika: ekran nie otwiera pliku, liczy się samo zapytanie.
            s.MapGet("/api/Products/{id}/Attachments/{attachmentId}", (HttpRequest r) => { asked.Add(r.Path); return Results.NotFound(); });
        });
        var company = ctx.Services.GetRequiredService<ICurrentCompanyService>();
        (company.APIUri, company.CompanyId, company.SalePriceType) = (new Uri(server.Urls.First()), 1, LorvomexEnums.SalePriceType.PriceA);
        var screen = ctx.Render<ProductDetails>(p => p.Add(x => x.Product, new ProductViewModel { ProductId = 5, ProductName = "Wiertarka" }));

        screen.WaitForAssertion(() => screen.FindAll("button").Single(b => b.TextContent.Contains("Dokumentacja")).Click(), TimeSpan.FromSeconds(5));
        var documentation = screen.FindComponent<ProductDocumentation>();
        Assert.Contains("Instrukcja obsługi [" + 1.5m.ToString("n2"), documentation.Markup);
        documentation.FindAll("p").Single(t => t.TextContent == "Instrukcja.pdf").Click();

        for (var i = 0; i < 100 && asked.Count == 0; i++) await Task.Delay(50);
        Assert.Equal("/api/Products/5/Attachments/7", Assert.Single(asked));
    }

    [Fact]
    public async Task Copy_button_opens_the_copy_of_the_company_and_saving_it_adds_a_second_company_to_LiteDB()
    {
        var mediator = ctx.Services.GetRequiredService<IMediator>();
        var sklep = ("Sklep", "jan", "http://127.0.0.1:1/");
        await mediator.Send(new AddNewCompanyCommand { Name = sklep.Item1, DefaultLogin = sklep.Item2, APIAddress = sklep.Item3 });
        ctx.Services.GetRequiredService<NavigationManager>().NavigateTo("/Companies");
        RenderFragment<RouteData> page = route => b => { b.OpenComponent<RouteView>(0); b.AddAttribute(1, nameof(RouteView.RouteData), route); b.CloseComponent(); };
        var router = ctx.Render<Router>(p => p.Add(r => r.AppAssembly, typeof(Companies).Assembly).Add(r => r.Found, page));

        router.WaitForAssertion(() => router.FindComponents<SquaredButton>().Single(b => b.Instance.Icon == CustomIcons.Copy).Find("button").Click(), TimeSpan.FromSeconds(5));
        router.WaitForAssertion(() =>
        {
            var copy = router.FindComponent<CompanyEdit>().Instance;
            Assert.Equal(sklep, (copy.Name, copy.Login, copy.Address));
        }, TimeSpan.FromSeconds(5));
        router.FindAll("button").Single(b => b.TextContent.Contains("Zapisz")).Click();
        dialogs.WaitForAssertion(() => dialogs.FindAll("button").Single(b => b.TextContent.Contains("Tak")).Click(), TimeSpan.FromSeconds(5));

        router.WaitForAssertion(() => Assert.Equal(2, router.FindComponents<CompanyPosition>().Count), TimeSpan.FromSeconds(5));
        var companies = (await mediator.Send(new RetrieveAllCompaniesQuery())).Data.Companies;
        Assert.Equal([sklep, sklep], companies.Select(c => (c.Name, c.DefaultLogin, c.APIAddress)));
        Assert.NotEqual(companies[0].Id, companies[1].Id);
    }
}
