/*
 * Runs end-of-day reports against an emulated fiscal printer and an emulated payment terminal. The
 * terminal handler builds each reply from the request's first field. The test saves both device
 * configurations with the local interface id, lets login-time code connect them, and polls until
 * both are ready. It then clicks three report tiles on Settlements. Finally it checks the report
 * dates in the printer frames and the exact ordered list of terminal requests.
 */
using Bunit;
using MediatR;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Lorvomex.Detal.Client.Tests.Infrastructure;
using Lorvomex.Detal.Common.Application.Features.Settings.Queries;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.Application.Models;
using Lorvomex.Detal.Common.UI.Components;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Common.UI.Pages.SubPages;
using Xunit;
using static Lorvomex.Detal.Client.Tests.Infrastructure.DevicePeer;

namespace Lorvomex.Detal.Client.Tests.UI;

// Zakończenie dnia (Rozliczenia): raporty drukarki fiskalnej Posnet i raport dobowy terminala eService, urządzenia na 127.0.0.1.
public class EndOfDayTests : ScreenContext
{
    [Fact]
    public async Task Settlements_send_the_fiscal_reports_with_their_dates_and_read_the_terminals_daily_report()
    {
        // The lambda captures this flag, so it keeps its value across requests for the terminal's
        // whole life.
        var closing = false;
        using var terminal = DevicePeer.EService(data =>
        {
            // Becomes true on a request starting "21" and stays true for the requests after it,
            // until one starting "22" resets it. Tracing "21…" gives true, "20…" stays true, and
            // "22…" gives false.
            closing = data.StartsWith("21") || closing && !data.StartsWith("22");
            // Requests are split on the FS separator, and the first field picks the reply. Any job
            // not listed is answered with its own code, FS and 0.
            return data.Split(FS)[0] switch
            {
                "20" => $"20{FS}0{FS}{(closing ? 6 : 0)}",
                "30" => $"30{FS}0{FS}000001,000002",
                // dwie transakcje; o trzecią terminal odpowiada "brak danych" (8)
                "33" => data.EndsWith($"{FS}3") ? $"33{FS}8" : $"33{FS}0{FS}000001,000002",
                // sumy: sprzedaż 2 na 24,68 zł, pozostałe grupy zerowe
                "35" => $"35{FS}0{FS}SUMA|SPRZEDAZ,2,2468" + string.Concat(Enumerable.Repeat("|X,0,0", 9)),
                "22" => $"22{FS}0{FS}31{FS}0{FS}" + new string(',', 33),
                var job => $"{job}{FS}0"
            };
        });
        using var printer = DevicePeer.Printer(Protocol.Posnet);
        var company = ctx.Services.GetRequiredService<ICurrentCompanyService>();
        company.CompanyId = 1;
        var local = await LocalInterfaceId(ctx.Services.GetRequiredService<IMediator>());
        await ctx.Services.GetRequiredService<IFiscalPrinterConfigurationService>().SaveConfigurationAsync(new()
            { Protocol = Protocol.Posnet, PrinterIP = "127.0.0.1", PrinterPort = printer.Port, LocalInterfaceId = local });
        await ctx.Services.GetRequiredService<ITerminalConfigurationService>().SaveTerminalConfigurationAsync(new()
            { Protocol = POSSettingsModel.TerminalModelType.EService, TerminalIp = "127.0.0.1", TerminalPort = terminal.Port, LocalInterfaceId = local, Timeout = 20 });

        // Jak przy logowaniu: stopka ekranu logowania (IConnectionsInfo) łączy się z drukarką i terminalem; czekamy na oba.
        ctx.Services.GetRequiredService<IConnectionsInfo>();
        company.LogOn();
        var (printerService, payments) = (ctx.Services.GetRequiredService<IFiscalPrinterService>(), ctx.Services.GetRequiredService<IPaymentService>());
        // Polls at most 100 times at 50 ms, so about five seconds, before the assertion below
        // fails.
        for (var i = 0; i < 100 && !(printerService.IsConnected && payments.IsInitialized); i++) await Task.Delay(50);
        Assert.True(printerService.IsConnected && payments.IsInitialized);
        var screen = ctx.Render<Settlements>();
        // ClickAsync waits for the tile's click handler to finish, so the reports run one after
        // another. WaitAsync turns a handler that hangs past ten seconds into a TimeoutException.
        Task Generate(string title) => screen.FindComponents<Tile>().Single(t => t.Instance.Title == title).Find("button")
            .ClickAsync(new MouseEventArgs()).WaitAsync(TimeSpan.FromSeconds(10));

        await Generate("Raport dobowy drukarki fiskalnej");
        await Generate("Raport miesięczny drukarki fiskalnej");
        await Generate("Raport dobowy terminala płatniczego");

        // The daily report carries today's date. The monthly report carries the first day of the
        // previous month; for example, a run in March expects February, day 01.
        Assert.Contains(printer.Requests, f => f.Contains($"dailyrep\tda{DateTime.Today:yyyy-MM-dd}\t"));
        Assert.Contains(printer.Requests, f => f.Contains($"monthlyrep\tda{DateTime.Today.AddMonths(-1):yyyy-MM}-01\tsu0\t"));
        // Terminal: raport transakcji, ich szczegóły aż do "brak danych", sumy; potem zamknięcie dnia (uzgodnienie, koniec transakcji).
        Assert.Equal([$"30{FS}1{FS}00", $"33{FS}1{FS}1", $"33{FS}1{FS}2", $"33{FS}1{FS}3", "35", $"21{FS}1{FS}31", $"22{FS}1"],
            terminal.Requests.Where(r => !r.StartsWith("20")));
        // No closing-failure message may appear in the dialog host after the terminal report.
        Assert.DoesNotContain("Problem z zamknięciem dnia", dialogs.Markup);
    }
}
