/*
 * Requests each admin-panel page through the in-memory test server and checks that it renders with
 * the greeting and without the permissions notice. A fake authentication scheme signs in a user
 * holding every permission. AdminHandler builds that principal on each request. The test registers
 * it as scheme "Admin" and makes it the default, so no login step is needed.
 */
using System.Security.Claims;
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Lorvomex.Detal.Server.Auth.Utilty;
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Server.WebApi.Tests;

// Panel administratora dla zalogowanego administratora (wszystkie uprawnienia); bez bazy każda strona dostaje błąd danych.
public class AdminPagesTests(WebApplicationFactory<Program> factory) : IClassFixture<WebApplicationFactory<Program>>
{
    private class AdminHandler(IOptionsMonitor<AuthenticationSchemeOptions> o, ILoggerFactory l, UrlEncoder e) : AuthenticationHandler<AuthenticationSchemeOptions>(o, l, e)
    {
        protected override Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            // Adds one "prm" claim for each value PolicyDecoder yields for Permission, holding its
            // Guid upper-cased, plus user id "1" and name "admin". The page check looks for this
            // name in the greeting.
            var claims = PolicyDecoder.Decode<Permission>().Select(p => new Claim("prm", p.Guid.ToString().ToUpper()))
                .Append(new Claim(ClaimTypes.NameIdentifier, "1")).Append(new Claim(ClaimTypes.Name, "admin"));
            return Task.FromResult(AuthenticateResult.Success(new AuthenticationTicket(new ClaimsPrincipal(new ClaimsIdentity(claims, "Admin")), "Admin")));
        }
    }

    [Theory]
    [InlineData("/Settings/")]
    [InlineData("/ProductGroups/")]
    [InlineData("/uoms/")]
    [InlineData("/Labels/")]
    [InlineData("/Users")]
    [InlineData("/Users/Permissions/1")]
    [InlineData("/Users/ChangeCard/1")]
    [InlineData("/LogInHistory/")]
    [InlineData("/ClientDiagnostics")]
    [InlineData("/Workstations/Settings/1")]
    [InlineData("/Profile/ChangePassword")]
    public async Task AdminPage_RendersForItsRoute(string route)
    {
        var client = factory.WithWebHostBuilder(b => b.ConfigureTestServices(s =>
        {
            s.AddAuthentication().AddScheme<AuthenticationSchemeOptions, AdminHandler>("Admin", null);
            // PostConfigure runs after the application's own configuration, so setting both
            // defaults here overrides whatever scheme the app registered as default.
            s.PostConfigure<AuthenticationOptions>(o => o.DefaultScheme = o.DefaultAuthenticateScheme = "Admin");
        })).CreateClient();

        var response = await client.GetAsync(route);
        var html = await response.Content.ReadAsStringAsync();
        // When the check fails, the message shows the response body, cut to its first 3000
        // characters.
        Assert.True(response.IsSuccessStatusCode, html.Length > 3000 ? html[..3000] : html);
        Assert.DoesNotContain("Brak uprawnień", html);
        Assert.Contains("Witaj admin", html);
    }
}
