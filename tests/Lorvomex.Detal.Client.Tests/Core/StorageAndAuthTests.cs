/*
 * Checks LiteDB storage and client authorization using the real registrations. The storage test
 * points IFileAccessService at a temporary folder, initializes LiteDbContext and runs a Company
 * through the repository. AuthServices registers auth, builds policies from Permission and
 * installs the permissions that the policy and permission-manager tests rely on.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using LiteDB;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Lorvomex.Detal.Client.Auth;
using Lorvomex.Detal.Client.Auth.Providers;
using Lorvomex.Detal.Client.Auth.Services;
using Lorvomex.Detal.Common.DAL;
using Lorvomex.Detal.Common.DAL.DTO;
using Lorvomex.Detal.Common.DAL.Services;
using Lorvomex.Detal.Common.Infrastructure.Interfaces;
using Lorvomex.Detal.Server.Shared.WellKnown;
using Xunit;

namespace Lorvomex.Detal.Client.Tests.Core;

public class StorageAndAuthTests
{
    /// <summary>
    /// The prm claim value that these tests expect to grant CanCancelSale and its alias
    /// SaleCancelation.
    /// </summary>
    private const string CancelSaleGuid = "F115D4E2-A86D-4CBF-A793-F35044D22CF8";

    [Fact]
    public void LiteDbInitialisesAndKeepsCompanies()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        try
        {
            // The using var is declared inside try, so the provider and its database file are
            // disposed before finally deletes the folder.
            using var provider = new ServiceCollection().AddCommonDAL()
                .AddSingleton(Fake<IFileAccessService>.Create(("GetLocalFilePath", (Func<string, string>)(f => Path.Combine(dir, f)))))
                .BuildServiceProvider();
            var context = provider.GetRequiredService<LiteDbContext>();
            // Initialize is expected to set UserVersion to 1 and create a Guid index on Setting.
            // The test checks this through LiteDB's $indexes system collection.
            context.Initialize();
            var db = context.GetDB();
            Assert.Equal(1, db.UserVersion);
            Assert.Contains(db.GetCollection("$indexes").FindAll(), x => x["collection"] == "Setting" && x["name"] == "Guid");

            var repository = provider.GetRequiredService<ILiteRepository>();
            var id = repository.Insert(new Company { Name = "Sklep", APIAddress = "http://127.0.0.1:5000", WorkstationId = 3 });
            var read = repository.SingleById<Company>(id);
            Assert.Equal(("Sklep", 3), (read.Name, read.WorkstationId));
            // Delete returns true for an existing id, and the collection is empty afterwards.
            Assert.True(repository.Delete<Company>(id));
            Assert.Empty(repository.FetchAll<Company>());
            Assert.True(File.Exists(Path.Combine(dir, "main.db")));
        }
        finally { Directory.Delete(dir, true); }
    }

    private static ServiceProvider AuthServices()
    {
        var services = new ServiceCollection().AddLogging();
        // Policies are added before the provider is built. InstallPermissions needs the built
        // provider, which is why it comes after.
        services.AddAuth().BuildPolicy<Permission>();
        var provider = services.BuildServiceProvider();
        provider.InstallPermissions<Permission>();
        return provider;
    }

    [Fact]
    public async Task PolicyGrantsOnlyWithThePermissionClaim()
    {
        using var provider = AuthServices();
        var authorization = provider.GetRequiredService<IAuthorizationService>();
        var granted = new ClaimsPrincipal(new ClaimsIdentity([new Claim("prm", CancelSaleGuid)], "Jwt"));
        // A random GUID in the same upper-case form, so the refusal depends only on the value.
        var refused = new ClaimsPrincipal(new ClaimsIdentity([new Claim("prm", Guid.NewGuid().ToString().ToUpper())], "Jwt"));

        Assert.True((await authorization.AuthorizeAsync(granted, nameof(Permission.CanCancelSale))).Succeeded);
        Assert.False((await authorization.AuthorizeAsync(refused, nameof(Permission.CanCancelSale))).Succeeded);
    }

    [Fact]
    public void PermissionManagerReadsPrmClaimsFromTheToken()
    {
        using var provider = AuthServices();
        var tokens = provider.GetRequiredService<ITokenContainer>();
        // An unsigned token carrying one prm claim plus name and id claims, written into the
        // container as the access token.
        var token = new JwtSecurityToken(claims: [new Claim("prm", CancelSaleGuid), new Claim(ClaimTypes.Name, "kasjer"), new Claim(ClaimTypes.NameIdentifier, "5")]);
        tokens.AddOrUpdate(WellKnown.AccessToken, new JwtSecurityTokenHandler().WriteToken(token));
        // The permission manager is resolved from a scope.
        var manager = provider.CreateScope().ServiceProvider.GetRequiredService<IUserPermissionManager>();

        // The manager reads the token only when it is told the token changed.
        manager.NotifyTokenChanged();

        Assert.True(manager.HasAccess(Permission.SaleCancelation)); // alias tej samej wartości
        Assert.False(manager.HasAccess(Permission.CanSetDiscount));
        Assert.Equal(new CurrentUser("5", "kasjer"), manager.GetCurrentUser());

        // Removing the token and notifying again takes the granted permission away.
        tokens.Remove(WellKnown.AccessToken);
        manager.NotifyTokenChanged();
        Assert.False(manager.HasAccess(Permission.CanCancelSale));
    }
}
