/*
 * Wires the server infrastructure into dependency injection. It first runs the caller's options
 * callback, then registers MediatR handlers with two pipeline behaviors, AutoMapper, settings
 * bound from the supplied configuration, and singleton and scoped services. It then scans this
 * assembly to bind each domain port interface to its adapter. Last, it adds the logged-in-user
 * command queue and the background worker that drains it.
 */
using System.Reflection;
using Awesome.Net.WritableOptions;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Lorvomex.Detal.Server.Infrastructure.Abstractions;
using Lorvomex.Detal.Server.Infrastructure.Behaviors;
using Lorvomex.Detal.Server.Infrastructure.Cache;
using Lorvomex.Detal.Server.Infrastructure.Handlers.Auth.Queues;
using Lorvomex.Detal.Server.Infrastructure.Services;
using zaltelin.LorvomexGUS;
using zaltelin.LorvomexGUS.Interfaces;

namespace Lorvomex.Detal.Server.Infrastructure;

public static class Bootstrapper
{
    /// <summary>Plik ustawień, do którego zapisywane są ustawienia zmieniane przez program (połączenie z bazą, licencja).</summary>
    public const string ConfigFile = "appsettings.config.json";

    public static IServiceCollection AddInfrastructureLayer(this IServiceCollection services, Action<InfrastructureOptions> options)
    {
        if (services is null) throw new ArgumentNullException(nameof(services));

        // The callback runs immediately, so ConfigurationRoot and the capacities must be set
        // inside it before the registrations below read them.
        var op = new InfrastructureOptions();
        options(op);
        var assembly = typeof(Bootstrapper).Assembly;

        //handlery MediatR i zachowania potoku
        services.AddMediatR(c =>
        {
            c.RegisterServicesFromAssembly(assembly);
            // MediatR nests open behaviors in registration order, so the exception-catching
            // behavior wraps the validation behavior and the handler.
            c.AddOpenBehavior(typeof(CatchAppExceptionBehavior<,>));
            c.AddOpenBehavior(typeof(FluentValidationBehavior<,>));
        });
        services.AddAutoMapper(assembly);

        //ustawienia
        services.Configure<DemoModeOptions>(op.ConfigurationRoot.GetSection(DemoModeOptions.DemoMode));
        services.Configure<AdyenTestModeOptions>(op.ConfigurationRoot.GetSection(AdyenTestModeOptions.TestMode));
        // Writable options are persisted to ConfigFile, so changes to licence and connection
        // strings made at run time are saved there.
        services.ConfigureWritableOptions<LicenceOptions>(op.ConfigurationRoot, LicenceOptions.Licence, ConfigFile);
        services.ConfigureWritableOptions<ConnectionStringsOptions>(op.ConfigurationRoot, ConnectionStringsOptions.ConnectionStrings, ConfigFile);

        //usługi
        services.AddSingleton<IFailedResultFactory, FailedResultFactory>();
        services.AddSingleton<IAppVersion, AppVersion>();
        services.AddScoped<IDetalApiGuard, DetalApiGuard>();
        services.AddScoped<ILicenceService, LicenceService>();
        services.AddScoped<ISessionLimitGuard, SessionLimitGuard>();
        services.AddScoped<IWorkstationStore, WorkstationStore>();
        services.AddScoped<ICommonCache, CommonCache>();
        services.AddScoped<IWorkstationCache, WorkstationCache>();
        services.AddScoped<IGusService, GusService>();

        //adaptery portów warstwy domain
        foreach (var adapter in assembly.GetTypes().Where(t => t is { IsClass: true, IsAbstract: false, Namespace: not null }
                     && t.Namespace.StartsWith("Lorvomex.Detal.Server.Infrastructure.Adapters")))
            foreach (var port in adapter.GetInterfaces().Where(i => i.Namespace?.StartsWith("Lorvomex.Detal.Server.Domain") == true))
                services.AddScoped(port, adapter);

        //kolejka zalogowanych użytkowników
        services.AddSingleton(new LoggedInUserCommandQueue(op.LoggedInUserCommandTaskCapacity));
        // The hosted worker consumes the queue registered on the line above.
        services.AddHostedService<LoggedInUserCommandQueueWorker>();

        return services;
    }

    public class InfrastructureOptions
    {
        public int PublishReceiptQueueTaskCapacity { get; set; }
        public int PublishPaymentQueueTaskCapacity { get; set; }
        public int PublishWarehouseDocumentQueueTaskCapacity { get; set; }
        public int LoggedInUserCommandTaskCapacity { get; set; }
        public IConfigurationRoot ConfigurationRoot { get; set; }
    }
}
