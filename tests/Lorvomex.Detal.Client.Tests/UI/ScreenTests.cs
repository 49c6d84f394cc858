using Bunit;
using MediatR;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using Lorvomex.Detal.Common.Application.Features.Companies.Commands;
using Lorvomex.Detal.Common.UI.Components.Dialogs;
using Lorvomex.Detal.Common.UI.Layouts;
using Lorvomex.Detal.Common.UI.Models;
using Lorvomex.Detal.Server.Shared.WellKnown;
using Lorvomex.Detal.Server.Shared.Wrappers;
using Xunit;

namespace Lorvomex.Detal.Client.Tests.UI;

// Ekrany Lorvomex.Detal.Common.UI w bUnit, z usługami zarejestrowanymi jak w Program klienta; serwer firmy na 127.0.0.1.
public class ScreenTests : ScreenContext
{
    private static Task<WebApplication> Server(List<string> tokenRequests) => Peer(server =>
    {
        server.MapGet("/api/SystemInformation", () => Results.Json(new { ClientNumber = "K1", AdditionalPaymentMethods = Array.Empty<object>() }));
        server.MapPost("/api/Auth/Token", async (HttpRequest r) =>
        {
            tokenRequests.Add(await new StreamReader(r.Body).ReadToEndAsync());
            return Results.Json(new FailedResponse(401, ["Nieprawidłowy login lub hasło"]), statusCode: 401);
        });
    });

    private async Task<IRenderedComponent<LoginLayout>> LoginScreen(string address)
    {
        var mediator = ctx.Services.GetRequiredService<IMediator>();
        await mediator.Send(new AddNewCompanyCommand { Name = "Sklep", APIAddress = address, WorkstationId = 3, DefaultLogin = "jan" });
        await mediator.Send(new AddNewCompanyCommand { Name = "Hurtownia", APIAddress = "http://127.0.0.1:1/", WorkstationId = 4 });
        var login = ctx.Render<LoginLayout>();
        login.WaitForAssertion(() => Assert.Equal(["Sklep", "Hurtownia"], login.Instance.CompaniesList.Select(c => c.Name)));
        var select = login.FindComponent<MudSelect<CompanyDataModel>>();
        await login.InvokeAsync(() => select.Instance.ValueChanged.InvokeAsync(login.Instance.CompaniesList[0]));
        return login;
    }

    [Fact]
    public async Task Login_screen_lists_the_companies_from_LiteDB_and_sends_the_login_to_the_companys_server()
    {
        var tokenRequests = new List<string>();
        await using var server = await Server(tokenRequests);
        var login = await LoginScreen(server.Urls.First() + "/");

        var password = login.FindComponents<MudTextField<string>>()[1];
        await login.InvokeAsync(() => password.Instance.ValueChanged.InvokeAsync("tajne"));
        login.Find("#login-submit-button").Click();

        for (var i = 0; i < 100 && tokenRequests.Count == 0; i++) await Task.Delay(50);
        Assert.Contains("\"jan\"", Assert.Single(tokenRequests));
        Assert.Contains("\"tajne\"", tokenRequests[0]);
        dialogs.WaitForAssertion(() => Assert.NotEmpty(dialogs.FindComponents<MessageDialog>()), TimeSpan.FromSeconds(5));
        Assert.DoesNotContain("MainPage", ctx.Services.GetRequiredService<NavigationManager>().Uri);
    }

    [Fact]
    public async Task Login_screen_refuses_an_empty_password_without_asking_the_server()
    {
        var tokenRequests = new List<string>();
        await using var server = await Server(tokenRequests);
        var login = await LoginScreen(server.Urls.First() + "/");

        login.Find("#login-submit-button").Click();

        dialogs.WaitForAssertion(() => Assert.Contains("Nieprawidłowe dane logowania", dialogs.Markup));
        Assert.Empty(tokenRequests);
    }

    [Fact]
    public async Task Cash_payment_dialog_settles_the_amount_due_and_gives_the_change()
    {
        var dialogService = ctx.Services.GetRequiredService<IDialogService>();
        var reference = await dialogs.InvokeAsync(() => dialogService.ShowAsync<CashPayment>("", new DialogParameters
        {
            { nameof(CashPayment.ToPay), 12.34m }, { nameof(CashPayment.PaymentType), AppEnums.PaymentType.Cash }
        }, new DialogOptions { FullScreen = true }));
        var accept = () => dialogs.FindAll("button").Single(b => b.TextContent.Contains("Przyjmij płatność"));
        Assert.True(accept().HasAttribute("disabled"));

        dialogs.FindAll("button").Single(b => b.TextContent.Trim() == "50").Click();
        Assert.Contains(37.66m.ToString("n2") + " zł", dialogs.Find(".rest").TextContent);
        accept().Click();

        var result = await reference.Result;
        Assert.Equal(50m, result.Data);
    }
}
