using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using Bunit;
using MediatR;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using Lorvomex.Detal.Common.Application.Features.Auth.Commands;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.UI.Components.Dialogs;
using Lorvomex.Detal.Common.UI.Layouts;
using Lorvomex.Detal.Common.UI.Pages;
using Lorvomex.Detal.Server.Application.Features.Auth.Responses;
using Lorvomex.Detal.Server.Application.Features.Common.Responses;
using Lorvomex.Detal.Server.Shared.WellKnown;
using Lorvomex.Detal.Server.Shared.Wrappers;
using Xunit;

namespace Lorvomex.Detal.Client.Tests.UI;

// Blokada ekranu (/MainPage): odblokowanie hasłem zalogowanego kasjera, sprawdzanym przez serwer firmy na 127.0.0.1.
public class LockScreenTests : ScreenContext
{
    [Fact]
    public async Task Locked_screen_refuses_a_wrong_password_and_unlocks_with_the_right_one()
    {
        var checks = new List<string>();
        await using var server = await Peer(s =>
        {
            s.MapGet("/api/VatRates", () => Results.Json(new RetrieveAllVatRatesQueryReponse([new() { Id = 1, Code = "A", Value = 23 }])));
            // An unsigned token carrying the cashier's name and id claims, valid for one hour.
            s.MapPost("/api/Auth/Token", () => Results.Json(new IssueTokenCommandResponse { Token = new JwtSecurityTokenHandler().WriteToken(
                new JwtSecurityToken(claims: [new Claim(ClaimTypes.Name, "kasjer"), new Claim(ClaimTypes.NameIdentifier, "5")], expires: DateTime.UtcNow.AddHours(1))) }));
            s.MapPost("/api/Auth/ValidatePassword", async (HttpRequest r) =>
            {
                // The body is read raw so the test can check which user and password were sent.
                var body = await new StreamReader(r.Body).ReadToEndAsync();
                // Locked because handlers run on server threads.
                lock (checks) checks.Add(body);
                // Only a body containing the JSON string "tajne" passes; anything else gets 401.
                return body.Contains("\"tajne\"") ? Results.Ok() : Results.Json(new FailedResponse(401, ["Unable to authenticate user password"]), statusCode: 401);
            });
        });
        var company = ctx.Services.GetRequiredService<ICurrentCompanyService>();
        (company.APIUri, company.SalePriceType, company.ClientNumber) = (new Uri(server.Urls.First()), LorvomexEnums.SalePriceType.PriceA, "K1");
        // Logs in first, so that unlocking sends the logged-in cashier's name along with the
        // password.
        Assert.True((await ctx.Services.GetRequiredService<IMediator>().Send(new LoginCommand("kasjer", "tajne", 3))).IsSuccess);
        var screen = ctx.Render<MainLayout>();
        screen.WaitForElement("#receiptProductList", TimeSpan.FromSeconds(5));

        // This button locks the screen instead of leaving the sale, which brings up BlockedScreen.
        screen.Find("#main-menu-logout-button").Click();
        var blocked = screen.WaitForComponent<BlockedScreen>(TimeSpan.FromSeconds(5));
        async Task Unlock(string password)
        {
            // The third text field is the password input. The index depends on the order of the
            // fields.
            await blocked.InvokeAsync(() => blocked.FindComponents<MudTextField<string>>()[2].Instance.ValueChanged.InvokeAsync(password));
            blocked.FindAll("button").Single(b => b.TextContent.Contains("Odblokuj")).Click();
        }

        // Złe hasło: serwer odmawia, ekran zostaje zablokowany z komunikatem.
        await Unlock("zle");
        dialogs.WaitForAssertion(() => Assert.Contains("[401] Błąd autoryzacji użytkownika. Nieprawidłowe dane logowania.", dialogs.Find("#dialog-text").TextContent), TimeSpan.FromSeconds(5));
        dialogs.Find("#dialog-button").Click();
        // The screen must still be locked after the refusal.
        Assert.Single(screen.FindComponents<BlockedScreen>());

        // Dobre hasło: powrót do sprzedaży.
        await Unlock("tajne");
        screen.WaitForAssertion(() => Assert.Empty(screen.FindComponents<BlockedScreen>()), TimeSpan.FromSeconds(5));
        screen.WaitForElement("#receiptProductList", TimeSpan.FromSeconds(5));
        // One check per attempt, with the wrong password first.
        Assert.Equal(2, checks.Count);
        Assert.All(checks, c => Assert.Contains("\"kasjer\"", c));
        Assert.Contains("\"zle\"", checks[0]);
    }
}
