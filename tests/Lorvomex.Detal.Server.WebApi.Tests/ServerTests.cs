/*
 * Exercises the server as freshly installed, with no reachable database. It covers the liveness
 * endpoint, the token-protected till endpoints, token issuance, API version header handling, the
 * redirect from login to the setup error page, and the database setup step. Each call gets a new
 * client from the shared factory. Client(false) turns off redirect following so that a redirect's
 * own status and Location can be checked.
 */
using System.Net;
using MediatR;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Lorvomex.Detal.Server.Application.Features.Setup.Commands;
using Lorvomex.Detal.Server.WebApi.Pages.Initialize;

namespace Lorvomex.Detal.Server.WebApi.Tests;

// Serwer jak po instalacji: ustawienia z appsettings*.json, bez bazy danych (placeholder {pos:...}).
public class ServerTests(WebApplicationFactory<Program> factory) : IClassFixture<WebApplicationFactory<Program>>
{
    private HttpClient Client(bool redirects = true) =>
        factory.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = redirects });

    [Fact]
    public async Task StatusAlive_Answers()
    {
        var response = await Client().GetAsync("/api/Status/Alive");
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
    }

    [Fact]
    public async Task TillCall_WithoutToken_IsRefused()
    {
        var response = await Client().GetAsync("/api/Products");
        Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
        // Uses a fresh client on a second till endpoint, so the 401 is shown for more than one
        // route.
        Assert.Equal(HttpStatusCode.Unauthorized, (await Client().GetAsync("/api/Workstations/1")).StatusCode);
    }

    [Fact]
    public async Task Token_WithoutDatabase_GivesErrorAnswer()
    {
        var response = await Client().PostAsJsonAsync("/api/Auth/Token", TokenByPassword);
        // Without a database the token call fails inside the server, so the expected answer is a
        // 500 carrying the not-configured message, not a 401.
        Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
        Assert.Contains("Lorvomex Detal Api nie zostało skonfigurowane", await response.Content.ReadAsStringAsync());
    }

    /// <summary>
    /// Password-based token request body, shared by the token and version-header tests and
    /// serialized as JSON.
    /// </summary>
    private static readonly object TokenByPassword = new { WorkstationId = 1, UserName = "admin", Password = "haslo", Version = "1.0.0.0" };

    [Theory]
    [InlineData("2.0", "CardNumber")] // v2: token na kartę, hasło nie wystarcza
    [InlineData("3.0", "")]           // wersja nieobsługiwana
    public async Task ApiVersionHeader_IsHonoured(string version, string error)
    {
        // For version 2.0 the request must be rejected with 400 and a body naming CardNumber. For
        // 3.0 only the 400 status really matters, because the expected text is empty and Contains
        // with "" always passes.
        var request = new HttpRequestMessage(HttpMethod.Post, "/api/Auth/Token") { Content = JsonContent.Create(TokenByPassword) };
        request.Headers.Add("x-api-version", version);
        var response = await Client().SendAsync(request);
        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Contains(error, await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Login_WithoutDatabase_LeadsToSetupError()
    {
        var client = Client(redirects: false);
        var login = await client.GetAsync("/Profile/Login");
        Assert.Equal(HttpStatusCode.Redirect, login.StatusCode);
        // Compared as OriginalString so the relative path in the Location header is checked
        // exactly as sent.
        Assert.Equal("/Setup/23500", login.Headers.Location!.OriginalString);

        var setup = await client.GetAsync("/Setup/23500");
        Assert.Equal(HttpStatusCode.OK, setup.StatusCode);
        // Wejście wprost, bez komunikatów w sesji.
        Assert.Equal(HttpStatusCode.OK, (await Client().GetAsync("/Setup/23500")).StatusCode);
    }

    [Fact]
    public async Task Setup_RendersDatabaseStep()
    {
        var html = await Client().GetStringAsync("/Setup");
        Assert.Contains("Połączenie z bazą danych", html);
        Assert.Contains("Serwer Sql", html);
    }

    [Fact]
    public async Task DatabaseStep_NoSqlServer_ShowsConnectionError()
    {
        // Port 0 lets the OS pick a free loopback port. Stopping the listener right away leaves a
        // port where nothing listens, so the connection attempt fails there instead of reaching
        // any real SQL Server.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();

        // Sends the command through MediatR from a scope of the app's own service provider,
        // bypassing the setup page, so the handler's result can be inspected directly.
        using var scope = factory.Services.CreateScope();
        var result = await scope.ServiceProvider.GetRequiredService<IMediator>()
            .Send(new SaveDbConfigurationCommand($"127.0.0.1,{port}", "sa", "haslo", "Lorvomex"));

        Assert.False(result.IsSuccess);
        // InitializeCommon.ErrorText turns the failed result into text, which must be the
        // connection failure message.
        Assert.Equal("Nie udało się połączyć z bazą danych Lorvomex ERP Handel", InitializeCommon.ErrorText(result));
    }
}
