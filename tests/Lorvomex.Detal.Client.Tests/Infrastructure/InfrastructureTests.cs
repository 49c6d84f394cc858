/*
 * Builds the client's service registrations with a temporary folder, a fake current company and
 * optional replacements. It then drives real handlers and services through MediatR against LiteDB,
 * local HTTP servers and the simulated devices of DevicePeer. The tests cover company
 * add/edit/delete, logout without a server, mapping of API errors, card payment through a
 * terminal, receipt printing for each fiscal protocol, and ZPL label printing. The company fake is
 * shared by the whole test class, so a test sets APIUri on it before sending the request that uses
 * it.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Net;
using System.Net.Sockets;
using System.Text;
using MediatR;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Lorvomex.Detal.Client.Auth;
using Lorvomex.Detal.Client.Auth.Providers;
using Lorvomex.Detal.Client.Tests.Core;
using Lorvomex.Detal.Common.Application.Features.Auth.Commands;
using Lorvomex.Detal.Common.Application.Features.Companies.Commands;
using Lorvomex.Detal.Common.Application.Features.Companies.Queries;
using Lorvomex.Detal.Common.Application.Features.Settings.Queries;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.Application.Models;
using Lorvomex.Detal.Common.DAL;
using Lorvomex.Detal.Common.Infrastructure;
using Lorvomex.Detal.Common.Infrastructure.Interfaces;
using Lorvomex.Detal.Common.Infrastructure.Services;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Server.Application.Features.Common.Queries;
using Lorvomex.Detal.Server.Shared.WellKnown;
using Lorvomex.Detal.Server.Shared.Wrappers;
using Lorvomex.Detal.Windows.Infrastructure;
using zaltelin.Fiscalization.Abstractions.Enums;
using Xunit;
using static Lorvomex.Detal.Client.Tests.Infrastructure.DevicePeer;

namespace Lorvomex.Detal.Client.Tests.Infrastructure;

public class InfrastructureTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test gets its own folder, removed in
    /// Dispose.
    /// </summary>
    private readonly string dir = Directory.CreateTempSubdirectory().FullName;
    /// <summary>
    /// CompanyId answers 1. APIUri starts null, and as a settable property of the fake it keeps
    /// whatever a test assigns.
    /// </summary>
    private readonly ICurrentCompanyService company = Fake<ICurrentCompanyService>.Create(("CompanyId", (int?)1));

    public void Dispose() => Directory.Delete(dir, true);

    // Rejestracje jak w Program.cs klienta; urządzenia i firma z testu.
    private ServiceProvider Client(params (Type Service, object Instance)[] replaced)
    {
        var services = new ServiceCollection().AddLogging();
        services.AddAuth();
        services.AddCommonEventBus();
        services.AddInfrastructureLayer(_ => { });
        services.AddWindowsInfrastructureLayer();
        services.AddCommonDAL();
        // Local files, including the LiteDB database, are created in the test's folder.
        services.AddSingleton(Fake<IFileAccessService>.Create(("GetLocalFilePath", (Func<string, string>)(f => Path.Combine(dir, f)))));
        services.AddSingleton(Fake<IEnvironmentSpecificInfo>.Create(("Version", "1.0")));
        services.AddSingleton(company);
        // Added after the defaults. The container resolves the last registration of a service, so
        // these replace the defaults.
        foreach (var (service, instance) in replaced) services.AddSingleton(service, instance);
        return services.BuildServiceProvider();
    }

    [Fact]
    public async Task Company_is_added_listed_edited_and_deleted_in_LiteDB()
    {
        using var client = Client();
        var mediator = client.GetRequiredService<IMediator>();

        // The edit below sets no WorkstationId, and the listing still shows 3.
        var added = await mediator.Send(new AddNewCompanyCommand { Name = "Sklep", APIAddress = "http://127.0.0.1:5000/", WorkstationId = 3 });
        Assert.True((await mediator.Send(new EditCompanyCommand { Id = added.Data.Id, Name = "Sklep 2", APIAddress = "http://127.0.0.1:5001/" })).IsSuccess);
        var listed = Assert.Single((await mediator.Send(new RetrieveAllCompaniesQuery())).Data.Companies);
        Assert.Equal(("Sklep 2", "http://127.0.0.1:5001/", 3), (listed.Name, listed.APIAddress, listed.WorkstationId));
        Assert.Equal("Sklep 2", (await mediator.Send(new RetrieveCompanyByIdQuery { Id = added.Data.Id })).Data.Name);

        Assert.True((await mediator.Send(new DeleteCompanyCommand { Id = added.Data.Id })).IsSuccess);
        Assert.Empty((await mediator.Send(new RetrieveAllCompaniesQuery())).Data.Companies);
        // After deletion, a lookup by id returns error code 404, and editing the same id fails.
        var missing = await mediator.Send(new RetrieveCompanyByIdQuery { Id = added.Data.Id });
        Assert.Equal(404, missing.ErrorCode);
        Assert.False((await mediator.Send(new EditCompanyCommand { Id = added.Data.Id, Name = "X" })).IsSuccess);
    }

    [Fact]
    public async Task Logout_while_the_server_is_unreachable_still_logs_out_locally()
    {
        // Binding to port 0 and stopping at once gives a loopback port with nothing listening, so
        // calls to that API address fail to connect.
        var closed = new TcpListener(IPAddress.Loopback, 0);
        closed.Start();
        company.APIUri = new Uri($"http://127.0.0.1:{((IPEndPoint)closed.LocalEndpoint).Port}/");
        closed.Stop();
        using var client = Client();
        using var scope = client.CreateScope();
        var tokens = scope.ServiceProvider.GetRequiredService<ITokenContainer>();
        // An unsigned access token that expires in an hour, plus a refresh token; logout is
        // expected to clear both.
        tokens.AddOrUpdate("accessToken", new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(expires: DateTime.UtcNow.AddHours(1))));
        tokens.AddOrUpdate("refreshToken", "refresh");

        // The test expects success even though the API address refuses connections.
        var result = await scope.ServiceProvider.GetRequiredService<IMediator>().Send(new LogoutCommand());

        Assert.True(result.IsSuccess);
        Assert.Null(tokens.Get("accessToken"));
        Assert.Null(tokens.Get("refreshToken"));
    }

    [Fact]
    public async Task Api_error_of_the_current_companys_server_becomes_the_clients_result()
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        await using var server = builder.Build();
        // The gift-card endpoint answers with status 404 and a FailedResponse carrying code 72404.
        // The client is expected to take the code and the message from the body.
        server.MapGet("/api/Workstations/GiftCardConfiguration", () => Results.Json(new FailedResponse(72404, ["Brak formy płatności"]), statusCode: 404));
        // Alive endpoint for the ping query, answering a fixed server time.
        server.MapGet("/api/Status/Alive", () => Results.Json(new { ServerTime = new DateTime(2026, 1, 2) }));
        await server.StartAsync();
        company.APIUri = new Uri(server.Urls.First());
        using var client = Client();
        var mediator = client.GetRequiredService<IMediator>();

        var result = await mediator.Send(new CheckGiftCardConfigurationQuery());
        var pong = await mediator.Send(new Common.Application.Features.Common.Queries.CustomAddressPingQuery { ApiUri = company.APIUri });
        // With the server stopped, the third call fails to connect. It carries no error code,
        // unlike the API error above.
        await server.StopAsync();
        var unreachable = await mediator.Send(new CheckGiftCardConfigurationQuery());

        Assert.Equal((false, 72404, "Brak formy płatności"), (result.IsSuccess, result.ErrorCode, result.Message));
        Assert.Equal(new DateTime(2026, 1, 2), pong.Data.ServerTime);
        Assert.False(unreachable.IsSuccess);
        Assert.Null(unreachable.ErrorCode);
    }

    [Theory]
    [InlineData("0", true)]
    [InlineData("1", false)]
    public async Task Card_payment_goes_through_an_eService_terminal_and_comes_back_mapped(string transactionResult, bool accepted)
    {
        // started flips at the first request that starts with "21", and polls counts status
        // requests after that.
        bool started = false;
        int polls = 0;
        using var terminal = DevicePeer.EService(data =>
        {
            started |= data.StartsWith("21");
            // Requests are fields split by FS, and the first field picks the answer. Before start,
            // a status request gets a status. The first poll after start gets a status with a
            // display text, and later polls a different status. "21" is acknowledged. Any other
            // command gets the transaction result with authorization code AUTH01.
            return data.Split(FS)[0] switch
            {
                "20" when !started => $"20{FS}0{FS}0",
                "20" => ++polls == 1 ? $"20{FS}0{FS}1{FS}0{FS}16,1,1,0,Zbliz karte" : $"20{FS}0{FS}6",
                "21" => $"21{FS}0",
                _ => $"22{FS}0{FS}1{FS}{transactionResult}{FS}AUTH01" + new string(',', 33) + "DF05022512"
            };
        });
        // Assigned only after the client is built. The fake's delegate reads the variable when it
        // is called, and the local interface id needs the built client's mediator.
        POSSettingsModel settings = null!;
        using var client = Client((typeof(ITerminalConfigurationService), Fake<ITerminalConfigurationService>.Create(("GetTerminalConfigurationAsync", (Func<Task<POSSettingsModel>>)(() => Task.FromResult(settings))))),
            (typeof(IFiscalPrinterService), Fake<IFiscalPrinterService>.Create()));
        settings = new POSSettingsModel { Protocol = POSSettingsModel.TerminalModelType.EService, TerminalIp = "127.0.0.1", TerminalPort = terminal.Port,
            LocalInterfaceId = await LocalInterfaceId(client.GetRequiredService<IMediator>()), Timeout = 20 };
        var payments = client.GetRequiredService<IPaymentService>();

        // The payment service is initialized before the payment is sent.
        await payments.InitializeAsync();
        var result = await payments.SendCardPaymentAsync(12.34m, msg: new Progress<PaymentStatusMessage>());
        ((IDisposable)payments).Dispose();

        // transactionResult "0" is expected to be accepted and "1" refused; AUTH01 comes back in
        // both cases.
        Assert.Equal(accepted, result.Succedeed);
        Assert.Equal("AUTH01", result.TerminalData.AuthorizationCode);
        // 12.34 is sent as 1234, an amount with two implied decimals.
        Assert.Contains($"21{FS}1{FS}1{FS}1234", terminal.Requests);
    }

    [Theory]
    [InlineData(Protocol.Posnet, "trline\tnaMleko A\tvt0\tpr349\til2\t")]
    [InlineData(Protocol.Elzab, "11\u001CAMleko A\u001EB2,00\u001ECA")]
    public async Task Fiscal_printer_service_picks_the_driver_of_the_protocol_and_prints_the_receipt(Protocol protocol, string line)
    {
        using var printerPeer = DevicePeer.Printer(protocol);
        FiscalPrinterSettingsModel settings = null!;
        // The same late assignment as in the card test: settings needs the interface id, which
        // needs the built client.
        using var client = Client((typeof(IFiscalPrinterConfigurationService), Fake<IFiscalPrinterConfigurationService>.Create(("GetConfigurationAsync", (Func<Task<FiscalPrinterSettingsModel>>)(() => Task.FromResult(settings))))));
        settings = new FiscalPrinterSettingsModel { Protocol = protocol, PrinterIP = "127.0.0.1", PrinterPort = printerPeer.Port,
            PageCoding = PageCoding.DrukarkaWindows1250, LocalInterfaceId = await LocalInterfaceId(client.GetRequiredService<IMediator>()) };
        // ActivatorUtilities builds FiscalPrinterService with constructor arguments from the
        // container, without a registration of its own.
        using var printer = ActivatorUtilities.CreateInstance<FiscalPrinterService>(client);
        // Two units at 3.49, rate A at 23 %, paid with 10 in cash. The expected tab-separated line
        // shows the price as 349 and the quantity as 2, while the other protocol's line shows
        // "2,00".
        var milk = Fake<IFiscalReceiptPosition>.Create(("VatRateCode", "A"), ("VatRateValue", 0.23m), ("FiscalName", "Mleko"), ("Price", 3.49m), ("Quantity", 2m), ("DiscountValueGross", 0m));
        var cash = Fake<IFiscalReceiptPayment>.Create(("PaymentType", AppEnums.PaymentType.Cash), ("PaymentValue", 10m));

        // The remaining receipt arguments are null or empty.
        var result = await printer.PrintReceipt([milk], [cash], null!, null!, []);
        printer.Disconnect();

        Assert.True(result!.Succeded);
        Assert.Equal(protocol, printer.CurrentProtocol);
        // The peer records whole frames, so the test looks for the position line inside any of
        // them.
        Assert.Contains(printerPeer.Requests, f => f.Contains(line));
    }

    [Fact]
    public async Task Label_is_prepared_without_polish_characters_and_sent_as_zpl_to_the_printer()
    {
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        // ReadToEndAsync completes only after the sender closes the connection, so received holds
        // the whole label.
        var received = Task.Run(async () =>
        {
            using var tcp = await listener.AcceptTcpClientAsync();
            return await new StreamReader(tcp.GetStream()).ReadToEndAsync();
        });
        var product = new LabelPrinterService.ProductLabelToPrint(1, "K1", "Żółć", "SZT", "5901234", 12.5m, 11m, 2.5m, null);
        var zpl = new ZplPrepareService().ZplCodeReplace("^XA^FD@(Name) @(UnitOfMeasurement)^FS^FD@(CurrentGrossPrice)^FS^FD@(PricePerLiter)^FS^BC^FD@(Barcode)^FS^XZ", product);

        await new ZplPrintService().PrintAsync($"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}", zpl);

        // "Żółć" becomes "Zolc", "SZT" becomes "szt", the price uses N2 in the current culture,
        // and PricePerLiter shows "-".
        Assert.Equal($"^XA^FDZolc szt^FS^FD{12.5m:N2}^FS^FD-^FS^BC^FD5901234^FS^XZ", await received);
        listener.Stop();
    }
}
