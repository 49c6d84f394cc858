using Bunit;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using Lorvomex.Detal.Client.Auth;
using Lorvomex.Detal.Client.Tests.Core;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.Business;
using Lorvomex.Detal.Common.DAL;
using Lorvomex.Detal.Common.Infrastructure;
using Lorvomex.Detal.Common.Infrastructure.Interfaces;
using Lorvomex.Detal.Common.UI;
using Lorvomex.Detal.Server.Shared.WellKnown;
using Lorvomex.Detal.Windows.Infrastructure;
using Xunit;

namespace Lorvomex.Detal.Client.Tests.UI;

// Wspólne dla testów ekranów Lorvomex.Detal.Common.UI: usługi zarejestrowane jak w Program klienta, dostawcy Mud i serwer firmy na 127.0.0.1.
public abstract class ScreenContext : IAsyncLifetime
{
    protected readonly BunitContext ctx = new();
    protected readonly string dir = Directory.CreateTempSubdirectory().FullName;
    protected readonly IRenderedComponent<MudDialogProvider> dialogs;

    protected ScreenContext()
    {
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        // Jak HostBuilder klienta (Production): bez sprawdzania zasięgów (singleton ICurrentUserPermission bierze scoped ICacheService).
        ctx.Services.UseServiceProviderFactory(new DefaultServiceProviderFactory(new ServiceProviderOptions()));
        ctx.Services.AddLogging();
        ctx.Services.AddAuth().BuildPolicy<Permission>();
        ctx.Services.AddCommonEventBus();
        ctx.Services.AddCommonUI();
        ctx.Services.AddBusinessDomain();
        ctx.Services.AddInfrastructureLayer(_ => { });
        ctx.Services.AddWindowsInfrastructureLayer();
        ctx.Services.AddCommonDAL();
        ctx.Services.AddSingleton(Fake<IFileAccessService>.Create(("GetLocalFilePath", (Func<string, string>)(f => Path.Combine(dir, f)))));
        ctx.Services.AddSingleton(Fake<IEnvironmentSpecificInfo>.Create(("Version", "1.0")));
        ctx.Services.AddSingleton(Fake<IEnvironmentSpecificAction>.Create());
        ctx.Render<MudPopoverProvider>();
        dialogs = ctx.Render<MudDialogProvider>();
    }

    public Task InitializeAsync() => Task.CompletedTask;

    public async Task DisposeAsync()
    {
        await ctx.DisposeAsync();
        Directory.Delete(dir, true);
    }

    protected static async Task<WebApplication> Peer(Action<WebApplication> map)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        var server = builder.Build();
        map(server);
        await server.StartAsync();
        return server;
    }
}
