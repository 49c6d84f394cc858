/*
 * Tests gift card release and gift card payment against a loopback company server. The Server
 * helper answers permissions, the card catalogue, stock, configuration, balance lookup and
 * release, and adds each release command to the caller's list. The first test shows that a card
 * with a known balance cannot be released again, while a new card is paid in cash and released for
 * its value. The second test opens the combined payment dialog for 20 and pays with the issued
 * card, whose balance is 5. It expects a refusal, with the full amount still due.
 */
using Bunit;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Common.UI.Pages;
using Lorvomex.Detal.Common.UI.Services;
using Lorvomex.Detal.Server.Application.Features.Auth.Responses;
using Lorvomex.Detal.Server.Application.Features.GiftCards.Commands;
using Lorvomex.Detal.Server.Application.Features.GiftCards.Queries;
using Lorvomex.Detal.Server.Application.Features.Products.Responses;
using Lorvomex.Detal.Server.Shared.WellKnown;
using Lorvomex.Detal.Server.Shared.Wrappers;
using Xunit;

namespace Lorvomex.Detal.Client.Tests.UI;

// Karty podarunkowe: wydanie karty (podstrona GiftCards) i zapłata kartą (okno płatności); serwer firmy na 127.0.0.1.
public class GiftCardTests : ScreenContext
{
    private const string IssuedCard = "KP-WYDANA";

    private async Task<WebApplication> Server(List<ReleaseGiftCardCommand> releases)
    {
        var server = await Peer(s =>
        {
            // The current user is granted access to PTD001.
            s.MapGet("/api/Permissions/CurrentUser", () => Results.Json(new RetrieveUserPermissionQueryResponse([new(Permission.PTD001) { HasAccess = true }])));
            // The only gift card on offer has Id 3 and value 50, which become the release's card
            // id and cash amount.
            s.MapGet("/api/Products/GiftCards", () => Results.Json(new RetrieveAllGiftCardsQueryResponse([new() { Id = 3, ProductId = 30, Value = 50m, Code = "KP50", Name = "Karta 50 zł" }])));
            s.MapGet("/api/InventoryState/ByProduct/{id}", () => Results.Json(new RetrieveProductInventoryStateQueryResponse(new() { ForSale = 5 }, [])));
            // The configuration request gets 200 with an empty body.
            s.MapGet("/api/Workstations/GiftCardConfiguration", () => Results.Ok());
            // Saldo zna serwer tylko dla karty już wydanej.
            s.MapGet("/api/GiftCards/Balance/{number}", (string number) => number == IssuedCard
                ? Results.Json(new RetrieveGiftCardBalanceQuery.Response(9, 5m))
                : Results.Json(new FailedResponse(404, ["Nie odnaleziono karty"]), statusCode: 404));
            s.MapPost("/api/GiftCards/Release", (ReleaseGiftCardCommand c) => { releases.Add(c); return Results.Ok(); });
        });
        ctx.Services.GetRequiredService<ICurrentCompanyService>().APIUri = new Uri(server.Urls.First());
        return server;
    }

    /// <summary>
    /// Clicks only inside the dialog host, retrying for up to five seconds. A duplicate label fails
    /// through Single.
    /// </summary>
    private void Click(string text) => dialogs.WaitForAssertion(() => dialogs.FindAll("button").Single(b => b.TextContent.Trim() == text).Click(), TimeSpan.FromSeconds(5));

    private async Task Scan(string cardNumber)
    {
        // The card number is fed through the scanner service only after the scan prompt is shown,
        // so it reaches the open dialog.
        dialogs.WaitForAssertion(() => Assert.Contains("Proszę zeskanować kartę podarunkową", dialogs.Markup), TimeSpan.FromSeconds(5));
        await dialogs.InvokeAsync(() => ctx.Services.GetRequiredService<IBarcodeScannerService>().BarcodeScanned(cardNumber));
    }

    [Fact]
    public async Task Gift_card_is_released_with_its_number_and_amount_unless_already_issued()
    {
        var releases = new List<ReleaseGiftCardCommand>();
        await using var server = await Server(releases);
        var page = ctx.Render<GiftCards>();
        // Kept as a lambda because the release button is clicked twice: once for the issued card
        // and once for the new one.
        var release = () => page.WaitForAssertion(() => page.FindAll("button").Single(b => b.TextContent.Trim() == "Wydaj kartę").Click(), TimeSpan.FromSeconds(5));

        release();
        await Scan(IssuedCard);
        // A card that has a balance counts as already issued, so release stops before payment and
        // nothing is posted.
        dialogs.WaitForAssertion(() => Assert.Contains("Ta karta została już wydana, nie można wydać jej ponownie.", dialogs.Markup), TimeSpan.FromSeconds(5));
        dialogs.Find("#dialog-button").Click();

        // Nowa karta: zapłata gotówką w oknie płatności, potem wydanie.
        release();
        await Scan("KP-NOWA");
        // Cash is selected, the full amount due is taken, the payment is accepted, and only then
        // is the card released.
        Click("Gotówka");
        Click("Kwota do zapłaty");
        Click("Przyjmij płatność");
        Click("Wydaj kartę podarunkową");

        dialogs.WaitForAssertion(() => Assert.Contains("Pomyślnie wydano kartę podarunkową.", dialogs.Markup), TimeSpan.FromSeconds(5));
        var sent = Assert.Single(releases);
        // The card id comes from the catalogue entry and the number is the one scanned. A single
        // cash payment equals the card value.
        Assert.Equal((3, "KP-NOWA"), (sent.GiftCardId, sent.CardNumber));
        Assert.Equal([new(AppEnums.PaymentType.Cash, 50m, null)], sent.Payments);
    }

    [Fact]
    public async Task Gift_card_payment_is_refused_when_the_cards_balance_is_too_low()
    {
        await using var server = await Server([]);
        // Gift card payment is switched on before the payment dialog opens.
        ctx.Services.GetRequiredService<ICurrentCompanyService>().IsGiftCardEnable = true;
        // The task is discarded so that the test can drive the dialog while the combined payment
        // is still running.
        _ = dialogs.InvokeAsync(() => ctx.Services.GetRequiredService<ICombinedPaymentService>().GetCombinedPayments(20m));

        Click("Karta podarunkowa");
        Click("Kwota do zapłaty");
        Click("Przyjmij płatność");
        await Scan(IssuedCard);

        // The amounts use the current culture's n2 format, the same formatting as the message, so
        // the check holds in any culture.
        dialogs.WaitForAssertion(() => Assert.Contains($"Kwota na karcie {5m:n2} PLN nie pozwala na zapłatę w wysokości {20m:n2} PLN", dialogs.Markup), TimeSpan.FromSeconds(5));
        // The refusal leaves the full 20 still to be paid.
        Assert.Contains(dialogs.FindAll(".paymentInfoContainer"), e => e.TextContent.Contains("Pozostało do zapłaty") && e.TextContent.Contains($"{20m:n2} zł"));
    }
}
