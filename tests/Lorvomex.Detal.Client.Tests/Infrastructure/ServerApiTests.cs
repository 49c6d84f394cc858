/*
 * Starts the real server program in-process on a loopback Kestrel port, with no database, and
 * sends two client MediatR requests to it: system information and login. The test checks that the
 * server's failures come back as unsuccessful client results that carry the server's status code
 * and messages. The nested factory is an xUnit class fixture, so the server starts once and is
 * shared. Its bound address is passed to the company service's API URI and to the
 * system-information query.
 */
using MediatR;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Lorvomex.Detal.Client.Tests.UI;
using Lorvomex.Detal.Common.Application.Features.Auth.Commands;
using Lorvomex.Detal.Common.Application.Features.Common.Queries;
using Lorvomex.Detal.Common.Application.Interfaces;
using Xunit;

namespace Lorvomex.Detal.Client.Tests.Infrastructure;

// Handlery API klienta (przez jego MediatR) wobec programu serwera (Lorvomex.Detal.Server.WebApi) na 127.0.0.1, bez bazy (placeholder {pos:...}).
public class ServerApiTests(ServerApiTests.Server server) : ScreenContext, IClassFixture<ServerApiTests.Server>
{
    // Prawdziwy Kestrel: RetrieveSystemInformationHandler tworzy własny HttpClient; adres z testu zamiast ListenAnyIP(5001) z appsettings.
    public class Server : WebApplicationFactory<Program>
    {
        /// <summary>
        /// Switches the factory to Kestrel before starting, so it listens on a real socket that a
        /// separately created HttpClient can reach, not just the in-memory test handler.
        /// </summary>
        public Server() { UseKestrel(); StartServer(); }

        /// <summary>
        /// Port 0 lets the operating system pick a free port. PreferHostingUrls(true) makes this
        /// URL take precedence over endpoints configured elsewhere.
        /// </summary>
        protected override void ConfigureWebHost(IWebHostBuilder builder) => builder.PreferHostingUrls(true).UseUrls("http://127.0.0.1:0");

        /// <summary>
        /// Reads the address actually bound after start, including the port chosen for 0. The
        /// trailing slash makes relative API paths append to the base instead of replacing its last
        /// segment.
        /// </summary>
        public string Address => Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First() + "/";
    }

    [Fact]
    public async Task SystemInformation_and_login_of_the_server_without_database_come_back_as_the_clients_errors()
    {
        ctx.Services.GetRequiredService<ICurrentCompanyService>().APIUri = new Uri(server.Address);
        // The login assertion below checks a translated message text, so translations are
        // installed before any request.
        Common.Application.Bootstrapper.InstallTranslations(ctx.Services);
        var mediator = ctx.Services.GetRequiredService<IMediator>();

        var info = await mediator.Send(new CustomRetrieveSystemInformationQuery(server.Address));
        var login = await mediator.Send(new LoginCommand("admin", "haslo", 1));

        // Błąd serwera (ExceptionResult bez szczegółów wyjątku) staje się wynikiem klienta z kodem serwera.
        Assert.Equal((false, 500), (info.IsSuccess, info.ErrorCode));
        // This is the server's generic text for an unhandled exception, so no exception details
        // reach the client.
        Assert.Equal("Unexpected error occured while handling request", info.Message);
        Assert.False(login.IsSuccess);
        Assert.Contains("Lorvomex Detal Api nie zostało skonfigurowane", login.Message);
    }
}
