using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using Lorvomex.Detal.Server.Auth.Abstractions;
using Lorvomex.Detal.Server.Auth.Permissions;
using Lorvomex.Detal.Server.Auth.SecurityStamp;
using Lorvomex.Detal.Server.Auth.Services;
using Lorvomex.Detal.Server.Auth.Utilty;
using Lorvomex.Detal.Server.Shared.WellKnown;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;
using Xunit;

namespace Lorvomex.Detal.Server.Auth.Tests;

public class AuthTests
{
    private const string Key = "klucz-testowy-co-najmniej-32-znaki-dlugi!";

    // Usługi tak, jak rejestruje je Program.cs serwera (sekcje "Jwt" i "Cookies" z ustawień).
    private static IServiceProvider Provider(string key = Key, int expireInMinutes = 15, Action<IServiceCollection>? extra = null)
    {
        var config = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["Jwt:Key"] = key, ["Jwt:Issuer"] = "detal", ["Jwt:Audience"] = "kasy",
            ["Jwt:TokenExpireInMinutes"] = expireInMinutes.ToString(), ["Cookies:CookieExpireInHours"] = "0",
        }).Build();
        var services = new ServiceCollection().AddLogging();
        services.AddAuth(o =>
        {
            o.CookieExpireInHours = config.GetRequiredSection("Cookies").GetValue<int>(nameof(Cookies.CookieExpireInHours));
            o.JwtSection = config.GetRequiredSection("Jwt");
            o.JwtAudience = config.GetRequiredSection("Jwt").GetValue<string>(nameof(Jwt.Audience));
            o.JwtIssuer = config.GetRequiredSection("Jwt").GetValue<string>(nameof(Jwt.Issuer));
            o.JwtKey = config.GetRequiredSection("Jwt").GetValue<string>(nameof(Jwt.Key));
        }).BuildPolicy<Permission>();
        extra?.Invoke(services);
        return services.BuildServiceProvider();
    }

    private static string Token(IServiceProvider provider, out Guid sid) =>
        provider.GetRequiredService<IJwtTokenService>().GenerateToken(
            new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim(ClaimTypes.NameIdentifier, "7") })), new Workstation(3, "KASA-1"), out sid);

    private static ClaimsPrincipal Validate(IServiceProvider server, string token) => new JwtSecurityTokenHandler().ValidateToken(token,
        server.GetRequiredService<IOptionsMonitor<JwtBearerOptions>>().Get(JwtBearerDefaults.AuthenticationScheme).TokenValidationParameters, out _);

    [Fact]
    public void Issued_token_is_accepted_by_the_bearer_options_and_carries_user_session_and_workstation()
    {
        var provider = Provider();
        var principal = Validate(provider, Token(provider, out var sid));

        Assert.Equal("7", principal.FindFirstValue(ClaimTypes.NameIdentifier));
        Assert.Equal(sid.ToString().ToUpper(), principal.FindFirstValue(ClaimTypes.Sid));
        Assert.Equal("3", principal.FindFirstValue("wri"));
        Assert.Equal("KASA-1", principal.FindFirstValue("wrn"));
    }

    [Fact]
    public void Expired_token_is_refused_but_still_read_for_refresh()
    {
        var provider = Provider(expireInMinutes: -10);
        var token = Token(provider, out _);

        Assert.Throws<SecurityTokenExpiredException>(() => Validate(provider, token));
        Assert.Equal("7", provider.GetRequiredService<IJwtTokenService>().GetPrincipalFromExpiredToken(token)!.FindFirstValue(ClaimTypes.NameIdentifier));
    }

    [Fact]
    public void Token_signed_with_another_key_is_refused_and_not_refreshed()
    {
        var token = Token(Provider(key: "zupelnie-inny-klucz-tez-dluzszy-niz-32-znaki"), out _);
        var server = Provider();

        Assert.ThrowsAny<SecurityTokenException>(() => Validate(server, token));
        Assert.Null(server.GetRequiredService<IJwtTokenService>().GetPrincipalFromExpiredToken(token));
    }

    [Fact]
    public void Password_hash_verifies_only_the_same_password_and_is_salted()
    {
        var hash = HashPassword.Generate("Tajne123");

        Assert.True(HashPassword.Validate("Tajne123", hash));
        Assert.False(HashPassword.Validate("tajne123", hash));
        Assert.NotEqual(hash, HashPassword.Generate("Tajne123"));
    }

    [Fact]
    public async Task Permission_policies_require_the_permission_guid_claim()
    {
        var authorization = Provider().GetRequiredService<IAuthorizationService>();
        ClaimsPrincipal User(string prm) => new(new ClaimsIdentity(new[] { new Claim("prm", prm) }, "test"));
        const string discount = "0B3AD0FC-9682-45B4-A6C8-59F235D6C006";

        Assert.True((await authorization.AuthorizeAsync(User(discount), Permission.CanSetDiscount.ToString())).Succeeded);
        Assert.False((await authorization.AuthorizeAsync(User(discount), Permission.CanSetPrice.ToString())).Succeeded);
        // nazwa z innej wersji (alias) prowadzi do tej samej polityki
        Assert.True((await authorization.AuthorizeAsync(User(discount), Permission.SellPage_SetDiscount.ToString())).Succeeded);
    }

    [Fact]
    public void Mapped_permissions_are_grouped_by_their_description()
    {
        var provider = Provider();
        new ApplicationBuilder(provider).MapPermissions<PermissionGroup, Permission>();
        var utils = provider.GetRequiredService<IPermissionUtils>();

        var user = utils.AllPermissionsInGroup(PermissionGroup.SmartPOS_User);
        Assert.Contains(user, p => p.Permission == Permission.CanSetDiscount);
        Assert.DoesNotContain(user, p => p.Permission == Permission.CanChangeLicence);
        Assert.Equal(Permission.CanChangeLicence, utils.Permission(new Guid("31122B63-5258-4B62-B9C5-D5370816BF5C")).Permission);
    }

    private class Stamps(string stamp) : IAppUserSecurityStampManager
    {
        public Task<string> Get(int userId) => Task.FromResult(userId == 7 ? stamp : null!);
        public Task Update(int userId, string securityStamp) => Task.CompletedTask;
    }

    private static async Task<CookieValidatePrincipalContext> ValidateCookie(string storedStamp)
    {
        var provider = Provider(extra: s => s.AddScoped<IAppUserSecurityStampManager>(_ => new Stamps(storedStamp)));
        var http = new DefaultHttpContext { RequestServices = provider.CreateScope().ServiceProvider };
        var principal = new ClaimsPrincipal(new ClaimsIdentity(new[]
            { new Claim(ClaimTypes.NameIdentifier, "7"), new Claim(ClaimTypes.PrimarySid, "abc-def") }, "Cookies"));
        var scheme = new AuthenticationScheme("Cookies", null, typeof(CookieAuthenticationHandler));
        var context = new CookieValidatePrincipalContext(http, scheme, new CookieAuthenticationOptions(), new AuthenticationTicket(principal, "Cookies"));
        await http.RequestServices.GetRequiredService<ValidatePrincipalCookieAuthenticationEvent>().ValidatePrincipal(context);
        return context;
    }

    [Fact]
    public async Task Cookie_is_kept_while_the_security_stamp_matches_and_dropped_after_it_changes()
    {
        Assert.NotNull((await ValidateCookie("ABC-DEF")).Principal);

        var changed = await ValidateCookie("nowy-stamp");
        Assert.Null(changed.Principal);
        Assert.Contains(".Lorvomex.Detal.cookie=;", changed.HttpContext.Response.Headers.SetCookie.ToString());
    }
}
