/*
 * Drives two record screens against a minimal HTTP peer on loopback: adding a contractor through
 * its validated dialog, and entering a cash deposit. The Server helper starts the peer with each
 * test's endpoints and points the company API URI at it. Every command the screens post therefore
 * lands in a list the test inspects afterwards. Click and Type locate controls by visible text or
 * label, and retry until the dialog host has rendered them.
 */
using Bunit;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.UI.Pages;
using Lorvomex.Detal.Server.Application.Features.Contractors.Commands;
using Lorvomex.Detal.Server.Application.Features.Contractors.Responses;
using Lorvomex.Detal.Server.Application.Features.Payments.Commands;
using Lorvomex.Detal.Server.Shared.WellKnown;
using Xunit;

namespace Lorvomex.Detal.Client.Tests.UI;

// Kartoteki: nowy kontrahent (ContractorsList i okno AddEditContractor) i wpłata gotówki (PaymentsList i PaymentsDialog); serwer firmy na 127.0.0.1.
public class CardIndexTests : ScreenContext
{
    /// <summary>
    /// Returns the running peer so the caller disposes it with await using. The first listening URL
    /// becomes the base address for all client API calls.
    /// </summary>
    private async Task<WebApplication> Server(Action<WebApplication> map)
    {
        var server = await Peer(map);
        ctx.Services.GetRequiredService<ICurrentCompanyService>().APIUri = new Uri(server.Urls.First());
        return server;
    }

    /// <summary>
    /// Single throws when there is no matching button or more than one. WaitForAssertion retries
    /// after each render for up to five seconds, so a button that appears late is still clicked,
    /// but a duplicate label fails the test.
    /// </summary>
    private static void Click<T>(IRenderedComponent<T> where, string text) where T : Microsoft.AspNetCore.Components.IComponent =>
        where.WaitForAssertion(() => where.FindAll("button").Single(b => b.TextContent.Trim() == text).Click(), TimeSpan.FromSeconds(5));

    /// <summary>
    /// Sets the value through ValueChanged on the renderer's dispatcher, the same path user input
    /// takes to update the bound model. Single fails if two string fields share the label.
    /// </summary>
    private Task Type(string label, string value) =>
        dialogs.InvokeAsync(() => dialogs.FindComponents<MudTextField<string>>().Single(f => f.Instance.Label == label).Instance.ValueChanged.InvokeAsync(value));

    [Fact]
    public async Task New_contractor_is_validated_then_sent_to_the_server_and_listed()
    {
        var sent = new List<AddContractorCommand>();
        await using var server = await Server(s =>
        {
            // The list starts empty, so a row that appears later can only come from the POST
            // response.
            s.MapGet("/api/Contractors", () => Results.Json(new List<ContractorResponse>()));
            // Records each posted command and echoes its code and name back with Id 7, which the
            // list then displays.
            s.MapPost("/api/Contractors", (AddContractorCommand c) => { sent.Add(c); return Results.Json(new ContractorResponse { Id = 7, Code = c.Code, Name = c.Name }); });
        });
        var list = ctx.Render<ContractorsList>();
        Click(list, "Nowy kontrahent");

        // Puste pola: błędy walidacji, nic nie idzie do serwera.
        Click(dialogs, "Zapisz");
        // Saving with every field empty must show all four validation messages, and the assertion
        // that follows proves no POST was made.
        dialogs.WaitForAssertion(() => Assert.All(new[] { "Kod nie może być pusty", "Nazwa nie może być pusta", "Miejscowość nie może być pusta", "Kod pocztowy nie może być pusty" },
            error => Assert.Contains(error, dialogs.Markup)));
        Assert.Empty(sent);

        // Code is never typed, yet the assertion below expects Code to equal Name, so the dialog
        // must fill the code from the name.
        await Type("Nazwa", "Hurtownia Maj");
        await Type("NIP/PESEL", "5260250274");
        await Type("Miejscowość", "Kraków");
        await Type("Kod pocztowy", "30-001");
        Click(dialogs, "Zapisz");

        list.WaitForAssertion(() => Assert.Contains("Hurtownia Maj", list.Markup), TimeSpan.FromSeconds(5));
        var contractor = Assert.Single(sent);
        // ContractorKindType is never chosen in the dialog, so COMPANY is the value it sends by
        // default.
        Assert.Equal((LorvomexEnums.ContractorKindType.COMPANY, "Hurtownia Maj", "Hurtownia Maj", "5260250274", "Kraków", "30-001"),
            (contractor.ContractorKindType, contractor.Code, contractor.Name, contractor.Nip, contractor.City, contractor.PostCode));
    }

    [Fact]
    public async Task Cash_deposit_is_confirmed_and_sent_to_the_server()
    {
        var deposits = new List<PublishDepositCommand>();
        // Each deposit command is recorded and answered with 200 and no body.
        await using var server = await Server(s => s.MapPost("/api/Payments/Deposit", (PublishDepositCommand c) => { deposits.Add(c); return Results.Ok(); }));
        var list = ctx.Render<PaymentsList>();
        Click(list, "Wpłata");

        // The amount field is found by id. The Change call is retried until the dialog has
        // rendered it.
        dialogs.WaitForAssertion(() => dialogs.Find("#paymentsDialogInputField").Change("150"), TimeSpan.FromSeconds(5));
        await Type("Opis płatności", "Zasilenie kasy");
        Click(dialogs, "Zatwierdź");
        // Two steps are needed: confirming the amount, then creating the document. The server call
        // happens only after the second.
        Click(dialogs, "Utwórz");

        dialogs.WaitForAssertion(() => Assert.Contains("Pomyślnie wystawiono wpłatę", dialogs.Markup), TimeSpan.FromSeconds(5));
        // Exactly one deposit must arrive, with amount 150 parsed from the text input, the typed
        // description and the cash payment type.
        Assert.Equal([new PublishDepositCommand(150m, "Zasilenie kasy", AppEnums.PaymentType.Cash)], deposits);
    }
}
