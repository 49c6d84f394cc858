/*
 * Exercises infrastructure handlers and services against real files and sockets but no live SQL
 * Server. Each test instance gets its own temp directory. Writable writes an appsettings file
 * there and binds writable options to one section, and SavedFile reads the file back to prove what
 * was or was not persisted. NoServer and NoServerConnectionString give a loopback endpoint that
 * nothing listens on, so licence checks and connection guards fail quickly with known error codes.
 * The nested stubs supply a fixed licence, session count or passing API guard, and throw
 * NotSupportedException from members a test should not reach.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using Awesome.Net.WritableOptions;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Lorvomex.Detal.DataAccess.Abstractions;
using Lorvomex.Detal.DataAccess.Providers;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Application.Features.Auth.Commands;
using Lorvomex.Detal.Server.Application.Features.Setup.Commands;
using Lorvomex.Detal.Server.Application.Features.Setup.Queries;
using Lorvomex.Detal.Server.Auth.Services;
using Lorvomex.Detal.Server.Infrastructure.Abstractions;
using Lorvomex.Detal.Server.Infrastructure.Exceptions;
using Lorvomex.Detal.Server.Infrastructure.Handlers.Auth.Commands;
using Lorvomex.Detal.Server.Infrastructure.Handlers.Setup.Command;
using Lorvomex.Detal.Server.Infrastructure.Handlers.Setup.Queries;
using Lorvomex.Detal.Server.Infrastructure.Services;
using Xunit;

namespace Lorvomex.Detal.Server.Infrastructure.Tests;

public class InfrastructureTests : IDisposable
{
    const string File = "appsettings.config.json";
    const string Placeholders = "Data Source={pos:SqlServer};Initial Catalog={pos:DbName};User ID={pos:SqlUser};Password={pos:SqlPassword}";
    /// <summary>
    /// Created per test instance, since xUnit makes a new instance for each test; Dispose removes
    /// it recursively.
    /// </summary>
    readonly string dir = Directory.CreateTempSubdirectory("s3-").FullName;

    public void Dispose() => Directory.Delete(dir, true);

    /// <summary>Address of 127.0.0.1 on a port where nothing listens.</summary>
    static string NoServer()
    {
        // Port 0 makes the OS pick a free port; stopping the listener at once leaves that port
        // closed, so connections to it are refused rather than left waiting.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return $"127.0.0.1,{port}";
    }

    /// <summary>
    /// Connect Timeout=2 bounds each connection attempt in seconds, keeping the failing paths
    /// short.
    /// </summary>
    static string NoServerConnectionString() => $"Data Source={NoServer()};User ID=a;Password=b;Connect Timeout=2";

    /// <summary>
    /// The file is written before Build because the configuration root reads it then. The writable
    /// options later update this same file under the given section.
    /// </summary>
    IWritableOptions<T> Writable<T>(string section, string json) where T : class, new()
    {
        System.IO.File.WriteAllText(Path.Combine(dir, File), json);
        var root = new ConfigurationBuilder().SetBasePath(dir).AddJsonFile(File).Build();
        return new ServiceCollection().ConfigureWritableOptions<T>(root, section, File)
            .BuildServiceProvider().GetRequiredService<IWritableOptions<T>>();
    }

    JsonNode SavedFile() => JsonNode.Parse(System.IO.File.ReadAllText(Path.Combine(dir, File)))!;

    /// <summary>
    /// The key goes into the Licence section, and the repository points at the unreachable server
    /// with null for its other dependencies. The triple-dollar raw string makes triple braces the
    /// interpolation markers, so the JSON braces stay literal.
    /// </summary>
    LicenceService Licence(string key) => new(new MemoryCache(new MemoryCacheOptions()),
        Writable<LicenceOptions>(LicenceOptions.Licence, $$$"""{"Licence":{"Key":"{{{key}}}"}}"""),
        new DapperRepository(new ConnectionContainer(NoServerConnectionString()), null!, null!));

    [Fact]
    public async Task TokenByPassword_IsRefusedWithLicenceError()
    {
        var version = new AppVersion();
        // Dependencies the refused path does not touch are passed as null; the same AppVersion
        // also supplies the client version sent in the command.
        var handler = new IssueTokenByPasswordCommandHandler(null!, null!, null!, null!, null!, null!, null!,
            Licence("ANY-KEY"), new PassingApiGuard(), null!, version);

        var result = await handler.Handle(new IssueTokenByPasswordCommand(1, "admin", "secret", version.Version.ToString()), default);

        // The refusal shows as a failed result with code 402 and no token data.
        Assert.False(result.IsSuccess);
        Assert.Equal(402, result.ErrorCode);
        Assert.Null(result.Data);
    }

    [Fact]
    public async Task UpdateLicence_RefusesKey_AndDoesNotSaveIt()
    {
        // The handler returns 22400 and the file still holds the original empty key, so the
        // refused key was not written.
        var result = await new UpdateLicenceCommandHandler(Licence("")).Handle(new UpdateLicenceCommand("NEW-KEY", "5260250995"), default);

        Assert.Equal(22400, result.ErrorCode);
        Assert.Equal("", (string)SavedFile()["Licence"]!["Key"]!);
    }

    [Theory]
    [InlineData(null, 0, true)]
    [InlineData(0, 500, false)]
    [InlineData(3, 3, true)]
    [InlineData(3, 2, false)]
    public async Task SessionLimitGuard_AppliesLicenceUserLimit(int? userLimit, int activeSessions, bool exceeded)
    {
        // No licence counts as exceeded even with 0 sessions. A limit of 0 is not enforced, so 500
        // sessions pass. 3 of 3 is exceeded, so reaching the limit counts, while 2 of 3 is not.
        var licence = userLimit is null ? null : new Licence(userLimit.Value, DateTime.Today.AddYears(1), "5260250995", false, "K");
        var guard = new SessionLimitGuard(new FixedLicence(licence), new FixedSessions(activeSessions));

        Assert.Equal(exceeded, await guard.IsLimitExceededAsync());
    }

    [Fact]
    public void DetalServerGuard_ReportsUnavailableServer_WithoutHanging()
    {
        // Uses the refused loopback endpoint; the 15-second bound fails the test if the check
        // waits well beyond the 2-second connect timeout.
        var guard = new DetalServerGuard(NoServerConnectionString());
        var watch = Stopwatch.StartNew();

        var e = Assert.Throws<DetalServerUnavailableException>(guard.CheckConnection);

        Assert.Equal(11001, e.ErrorCode);
        Assert.True(watch.Elapsed < TimeSpan.FromSeconds(15));
    }

    [Fact]
    public void WritableOptions_WritesChangedKeyBackToItsFile()
    {
        var options = Writable<LicenceOptions>(LicenceOptions.Licence, """{"Licence":{"Key":"old"},"Jwt":{"Issuer":"pos"}}""");

        // saveChanges: true writes the file; the asserts then show that the Jwt section survives
        // and that the in-memory Value carries the new key.
        options.Update(o => o.Key = "new", saveChanges: true);

        Assert.Equal("new", (string)SavedFile()["Licence"]!["Key"]!);
        Assert.Equal("pos", (string)SavedFile()["Jwt"]!["Issuer"]!);
        Assert.Equal("new", options.Value.Key);
    }

    [Theory]
    [InlineData(Placeholders, "", "", "")]
    [InlineData("Data Source=srv\\SQL;Initial Catalog=ERP;User ID=sa;Password=tajne", "srv\\SQL", "ERP", "tajne")]
    public async Task RetrieveDbConfiguration_HidesPlaceholders(string connectionString, string server, string db, string password)
    {
        var options = Writable<ConnectionStringsOptions>("ConnectionStrings",
            new JsonObject { ["ConnectionStrings"] = new JsonObject { ["Default"] = connectionString } }.ToJsonString());

        var result = await new RetrieveDbConfigurationQueryHandler(options).Handle(new RetrieveDbConfigurationQuery(), default);

        Assert.Equal((server, db, password), (result.Data.SqlServer, result.Data.DbName, result.Data.SqlPassword));
    }

    [Fact]
    public async Task SaveDbConfiguration_ConnectsToGivenServer_AndStopsAtGuard()
    {
        // A real listener stands in for the given server so the test can prove the handler opened
        // a TCP connection to it.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var options = Writable<ConnectionStringsOptions>("ConnectionStrings",
            $$$"""{"ConnectionStrings":{"Default":"{{{Placeholders}}};Connect Timeout=3"}}""");
        var handler = new SaveDbConfigurationCommandHandler(options, NullLogger<SaveDbConfigurationCommandHandler>.Instance);

        // The continuation closes the accepted client and yields true; awaiting it later fails if
        // no connection ever arrived.
        var accepted = listener.AcceptTcpClientAsync().ContinueWith(t => { t.Result.Close(); return true; });
        var result = await handler.Handle(new SaveDbConfigurationCommand($"127.0.0.1,{((IPEndPoint)listener.LocalEndpoint).Port}", "sa", "tajne", "ERP"), default);
        listener.Stop();

        Assert.True(await accepted);
        // Even after connecting, the handler returns 11001, and the file keeps the placeholder
        // string plus the timeout, so nothing was saved.
        Assert.Equal(11001, result.ErrorCode);
        Assert.Equal(Placeholders + ";Connect Timeout=3", (string)SavedFile()["ConnectionStrings"]!["Default"]!);
    }

    /// <summary>
    /// Lets the token handler pass its API availability and database upgrade checks without doing
    /// anything.
    /// </summary>
    class PassingApiGuard : IDetalApiGuard
    {
        public void ThrowIfApiNotAvailable() { }
        public bool TryIsDbUpgraded() => true;
    }

    /// <summary>
    /// Returns the given licence, including null; every other member throws, so any use beyond
    /// GetLicence fails the test.
    /// </summary>
    class FixedLicence(Licence? licence) : ILicenceService
    {
        public Licence GetLicence() => licence!;
        public bool IsTest() => throw new NotSupportedException();
        public bool IsValid() => throw new NotSupportedException();
        public void Update(string key, string nip = null) => throw new NotSupportedException();
    }

    /// <summary>
    /// Reports a fixed active session count; the other members throw, so a guard calling them would
    /// fail the test.
    /// </summary>
    class FixedSessions(int count) : IUserSessionStore
    {
        public Task<int> RetrieveActiveSessionCountAsync() => Task.FromResult(count);
        public Task<bool> RefreshSessionAsync(int userId, Guid sid) => throw new NotSupportedException();
        public Task<bool> RemoveSessionAsync(int userId, Guid sid) => throw new NotSupportedException();
        public Task<bool> RemoveSessionAsync(int userId) => throw new NotSupportedException();
    }
}
