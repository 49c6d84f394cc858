// Stand-in for the Windows client's window (Lorvomex.Detal.Windows.Client Program.cs + FormMain with its WinForms BlazorWebView), which can't run
// on Linux: an ASP.NET Core Blazor Server app on 127.0.0.1 that registers the same services, runs the same start-up calls,
// serves FormMain's host page (Lorvomex.Detal.Windows.Client wwwroot/index.html) with the Blazor Server script and renders Common.UI.App into #app.
// Start: dotnet run --project stubs/Lorvomex.Detal.Windows.Client.Host (http://127.0.0.1:5080; another: -- --urls http://127.0.0.1:PORT)
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.Infrastructure.Interfaces;
using Lorvomex.Detal.Common.Infrastructure.Services;
using Lorvomex.Detal.Windows.Client.Services;
using Microsoft.AspNetCore.Components.Web;
using Serilog;

namespace Lorvomex.Detal.Windows.Client.Host;

public static class ClientHost
{
    public static Task Main(string[] args) => Build(args).RunAsync();

    public static WebApplication Build(string[] args)
    {
        Environment.CurrentDirectory = AppContext.BaseDirectory; // like the client in its own folder: main.db, serilogs
        Directory.CreateDirectory("serilogs");
        Log.Logger = new LoggerConfiguration()
            .MinimumLevel.Information()
            .MinimumLevel.Override("Microsoft", Serilog.Events.LogEventLevel.Warning)
            .MinimumLevel.Override("System", Serilog.Events.LogEventLevel.Warning)
            .WriteTo.Console()
            .WriteTo.File(Path.Combine("serilogs", "logs-.log"), rollingInterval: RollingInterval.Day)
            .Enrich.FromLogContext()
            .CreateLogger();

        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ApplicationName = typeof(ClientHost).Assembly.GetName().Name });
        builder.WebHost.UseStaticWebAssets();
        if (builder.Configuration["urls"] is null)
            builder.WebHost.UseUrls("http://127.0.0.1:5080");
        builder.Host.UseSerilog();

        var services = builder.Services;
        // BlazorWebView's part: Blazor Server with App as a root component that the page adds into #app
        services.AddServerSideBlazor(o => o.RootComponents.RegisterForJavaScript<Common.UI.App>("app"));
        Lorvomex.Detal.Client.Auth.Bootstrapper.AddAuth(services).BuildPolicy<Server.Shared.WellKnown.Permission>();
        Common.Infrastructure.Bootstrapper.AddCommonEventBus(services);
        Common.UI.Bootstrapper.AddCommonUI(services);
        Common.Business.Bootstrapper.AddBusinessDomain(services);
        Common.Infrastructure.Bootstrapper.AddInfrastructureLayer(services, o =>
        {
            o.AddHttpRequestLogging = true;
            o.AddHttpResponseLogging = true;
        });
        Infrastructure.Bootstrapper.AddWindowsInfrastructureLayer(services);
        Common.DAL.Bootstraper.AddCommonDAL(services);
        services.AddTransient<IFileAccessService, FileAccessService>();
        services.AddTransient<IEnvironmentSpecificInfo, EnvironmentSpecificInfo>();
        services.AddTransient<IEnvironmentSpecificAction, EnvironmentSpecificAction>();

        var app = builder.Build();

        // Program: log limit; FormMain: active, permissions, translations, LiteDB indexes
        using (var scope = app.Services.CreateScope())
        {
            scope.ServiceProvider.GetRequiredService<ClientLogBundleService>().EnforceDirectoryLimit();
            var lifecycle = scope.ServiceProvider.GetRequiredService<IApplicationLifecycleService>();
            lifecycle.SetActive(true);
            app.Lifetime.ApplicationStopping.Register(() => lifecycle.SetActive(false));
            Lorvomex.Detal.Client.Auth.Bootstrapper.InstallPermissions<Server.Shared.WellKnown.Permission>(scope.ServiceProvider);
            Common.Application.Bootstrapper.InstallTranslations(scope.ServiceProvider);
            scope.ServiceProvider.GetRequiredService<Common.DAL.Services.LiteDbContext>().Initialize();
        }

        // The page names blazor.webview.js for BlazorWebView; here it is swapped for the Blazor
        // Server script, with autostart off so the 'app' root component is added only after
        // Blazor.start resolves.
        var page = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "client", "index.html")).Replace(
            "<script src=\"_framework/blazor.webview.js\"></script>",
            "<script src=\"_framework/blazor.server.js\" autostart=\"false\"></script>\n" +
            "    <script>Blazor.start().then(() => Blazor.rootComponents.add(document.querySelector('#app'), 'app', {}));</script>");
        app.UseStaticFiles();
        app.UseRouting();
        app.MapBlazorHub();
        app.MapFallback(() => Results.Content(page, "text/html; charset=utf-8"));
        return app;
    }
}
