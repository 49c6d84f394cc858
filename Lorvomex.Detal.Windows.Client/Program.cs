/*
 * Entry point that sets up file logging, applies the Windows Forms settings and builds a generic
 * host whose service collection carries every layer's registrations. From one scope of that host
 * it trims the log folder and then runs FormMain until the window closes. Any exception that
 * escapes is logged as fatal, and the logger is always flushed at the end.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Serilog;
using Lorvomex.Detal.Common.Application;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.DAL;
using Lorvomex.Detal.Common.Infrastructure;
using Lorvomex.Detal.Common.Infrastructure.Interfaces;
using Lorvomex.Detal.Common.Infrastructure.Services;
using Lorvomex.Detal.Common.UI;
using Lorvomex.Detal.Windows.Client;
using Lorvomex.Detal.Windows.Client.Services;
using Lorvomex.Detal.Windows.Infrastructure;

namespace Lorvomex.Detal.Windows.Client;

internal static class Program
{
    /// <summary>
    ///  The main entry point for the application.
    /// </summary>
    [STAThread]
    static void Main()
    {
        // The folder is relative to the current directory and must exist before the file sinks
        // write into it.
        Directory.CreateDirectory("serilogs");

        // Pozostawiam logowanie do plików
        Log.Logger = new LoggerConfiguration()
            .MinimumLevel.Information()
            .MinimumLevel.Override("Microsoft", Serilog.Events.LogEventLevel.Warning)
            .MinimumLevel.Override("System", Serilog.Events.LogEventLevel.Warning)
            .WriteTo.File(
                path: "serilogs\\logs-.log",
                outputTemplate: "{Timestamp:dd.MM HH:mm:ss.fffzzz} [{Level:u3}] {Message}{NewLine}{Exception}",
                fileSizeLimitBytes: 10 * 1024 * 1024,
                rollingInterval: RollingInterval.Day,
                rollOnFileSizeLimit: true,
                retainedFileCountLimit: null,
                retainedFileTimeLimit: TimeSpan.FromDays(30))
                .MinimumLevel.Override("zaltelin.Payments", Serilog.Events.LogEventLevel.Debug)
                .WriteTo.Logger(x => x  // logi płatności do pliku
                    .Filter.ByIncludingOnly(Serilog.Filters.Matching.FromSource("zaltelin.Payments"))
                    .WriteTo.File(
                        path: "serilogs\\payments-logs-.log",
                        outputTemplate: "{Timestamp:dd.MM HH:mm:ss.fffzzz} [{Level:u3}] {Message}{NewLine}{Exception}",
                        fileSizeLimitBytes: 10 * 1024 * 1024,
                        rollingInterval: RollingInterval.Day,
                        rollOnFileSizeLimit: true,
                        retainedFileCountLimit: null,
                        retainedFileTimeLimit: TimeSpan.FromDays(30)))
            .Enrich.FromLogContext()
            .CreateLogger();

        // These settings must be applied before any form is created.
        ApplicationConfiguration.Initialize();
        try
        {



            // The host is built but not started; only its service provider is used, through one
            // scope that stays open until the message loop ends.
            using (var scope = new HostBuilder()
                .ConfigureServices((context, services) =>
                {
                    // Scoped, so FormMain is resolved from this scope and receives the scope's
                    // provider as its IServiceProvider.
                    services.AddScoped<FormMain>();
                    services.AddWindowsFormsBlazorWebView();
                    Lorvomex.Detal.Client.Auth.Bootstrapper.AddAuth(services)
                        .BuildPolicy<Lorvomex.Detal.Server.Shared.WellKnown.Permission>();
                    Lorvomex.Detal.Common.Infrastructure.Bootstrapper.AddCommonEventBus(services);
                    Lorvomex.Detal.Common.UI.Bootstrapper.AddCommonUI(services);
                    Lorvomex.Detal.Common.Business.Bootstrapper.AddBusinessDomain(services);
                    Lorvomex.Detal.Common.Infrastructure.Bootstrapper.AddInfrastructureLayer(services,
                        o =>
                        {
                            o.AddHttpRequestLogging = true;
                            o.AddHttpResponseLogging = true;
                        });
                    Lorvomex.Detal.Windows.Infrastructure.Bootstrapper.AddWindowsInfrastructureLayer(services);
                    Lorvomex.Detal.Common.DAL.Bootstraper.AddCommonDAL(services);
                    // Binds the shared interfaces to this project's Windows implementations.
                    services.AddTransient<IFileAccessService, FileAccessService>();
                    services.AddTransient<IEnvironmentSpecificInfo, EnvironmentSpecificInfo>();
                    services.AddTransient<IEnvironmentSpecificAction, EnvironmentSpecificAction>();
                })
                .UseSerilog()
                .Build()
                .Services
                .CreateScope())
            {
                // Runs once at startup, before the window is shown.
                var logBundleService = scope.ServiceProvider.GetRequiredService<ClientLogBundleService>();
                logBundleService.EnforceDirectoryLimit(); // domyślnie 100MB

                // Blocks until the main form closes; FormMain's closed handler then exits the
                // process.
                System.Windows.Forms.Application.Run(scope.ServiceProvider.GetRequiredService<FormMain>());
            }
        }
        catch (Exception ex)
        {
            // Exceptions from setup or escaping the message loop are logged and not rethrown.
            Log.Fatal(ex, "Program został nieoczekiwanie zatrzymany");
        }
        finally
        {
            // Writes any buffered events to the log files.
            Log.CloseAndFlush();
        }
    }
}
