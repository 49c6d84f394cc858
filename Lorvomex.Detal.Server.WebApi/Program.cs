/*
 * Configures and starts a web host that serves MVC controllers, minimal APIs, Razor Pages and a
 * server-side Blazor UI, and it can run as a Windows service. Serilog is built from configuration
 * before the try block, so the catch handlers at the bottom can log a fatal startup failure and
 * flush it. Services are registered layer by layer, and Kestrel endpoints are checked against the
 * hosting section. The request pipeline and endpoints are then mapped. An installed server must
 * match the expected version and then gets its SQL modules and permissions installed, while a
 * "/reset" first argument runs an interactive admin password change and exits without serving.
 */
using Asp.Versioning;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Hosting.WindowsServices;
using Microsoft.FeatureManagement;
using MudBlazor.Services;
using Serilog;
using Lorvomex.Detal.DataAccess;
using Lorvomex.Detal.Server.Application;
using Lorvomex.Detal.Server.Auth;
using Lorvomex.Detal.Server.Domain.Common;
using Lorvomex.Detal.Server.Domain.Contractors;
using Lorvomex.Detal.Server.Domain.Payments;
using Lorvomex.Detal.Server.Domain.Products;
using Lorvomex.Detal.Server.Domain.Sales;
using Lorvomex.Detal.Server.Domain.Warehouse;
using Lorvomex.Detal.Server.Infrastructure;
using Lorvomex.Detal.Server.Infrastructure.Abstractions;
using Lorvomex.Detal.Server.Shared.WellKnown;
using Lorvomex.Detal.Server.WebApi.Controllers;
using Lorvomex.Detal.Server.WebApi.BlazorServices;
using Lorvomex.Detal.Server.WebApi.Exceptions;
using Lorvomex.Detal.Server.WebApi.Extensions;
using Lorvomex.Detal.Server.WebApi.Middleware;
using Lorvomex.Detal.Server.Infrastructure.Services;

// Sets a process environment variable so that code reading the environment can find the
// executable's folder whatever the current working directory is.
Environment.SetEnvironmentVariable("SMARTPOS_BASE_DIRECTORY", AppContext.BaseDirectory);

// A Windows service does not start in the executable's folder, so the content root is pinned
// there; otherwise default keeps the builder's usual content root.
var webAppOptions = new WebApplicationOptions
{
    Args = args,
    ContentRootPath = WindowsServiceHelpers.IsWindowsService() ? AppContext.BaseDirectory : default
};

var builder = WebApplication.CreateBuilder(webAppOptions);
// This source is added after the builder's defaults, so its keys override them. The file is
// required, and because this line runs before the try block, a missing file ends the process
// without reaching the fatal log handlers.
builder.Configuration.AddJsonFile("appsettings.config.json");

Log.Logger = new LoggerConfiguration().ReadFrom.Configuration(builder.Configuration).CreateLogger();

try
{
    // This has no effect when the process is not running as a Windows service, so the same binary
    // also runs from a console.
    builder.Host.UseWindowsService();
    builder.Host.UseSerilog();

    //wstrzyknięcie memory cache
    builder.Services.AddMemoryCache();

    builder.Services.AddControllers();

    //wstrzyknięcie httccontext
    builder.Services.AddHttpContextAccessor();

    builder.Services.AddDistributedMemoryCache();

    // Session state lives in the distributed memory cache registered above. With a ten-second idle
    // timeout, session data is dropped after ten seconds without a request from that client.
    builder.Services.AddSession(options =>
    {
        options.IdleTimeout = TimeSpan.FromSeconds(10);
        options.Cookie.HttpOnly = true;
        options.Cookie.IsEssential = true;
    });

    // Clients pick a version through the x-api-version header. A request without it is treated as
    // 1.0, and responses report the supported versions.
    builder.Services
        .AddApiVersioning(o =>
        {
            o.DefaultApiVersion = new ApiVersion(1, 0);
            o.AssumeDefaultVersionWhenUnspecified = true;
            o.ReportApiVersions = true;
            o.ApiVersionReader = new HeaderApiVersionReader("x-api-version");
        })
        .AddApiExplorer();

    builder.Services.AddInfrastructureLayer(o =>
    {
        o.PublishReceiptQueueTaskCapacity = 5;
        o.PublishPaymentQueueTaskCapacity = 5;
        o.PublishWarehouseDocumentQueueTaskCapacity = 2;
        o.LoggedInUserCommandTaskCapacity = 50;
        o.ConfigurationRoot = builder.Configuration;
    });

    builder.Services.AddApplicationLayer();

    builder.Services.AddDataAccessLayer(o =>
    {
        o.ConnectionStringName = "Default";
    });

    builder.Services.AddScoped<DefaultDialogService>();
    builder.Services.AddRazorPages();
    builder.Services.AddServerSideBlazor(o => { o.DetailedErrors = true; });

    builder.Services.AddMudServices(o =>
    {
        o.SnackbarConfiguration.PositionClass = MudBlazor.Defaults.Classes.Position.TopRight;
        o.SnackbarConfiguration.PreventDuplicates = false;
        o.SnackbarConfiguration.NewestOnTop = false;
        o.SnackbarConfiguration.ShowCloseIcon = true;
        o.SnackbarConfiguration.VisibleStateDuration = 1000;
        o.SnackbarConfiguration.HideTransitionDuration = 500;
        o.SnackbarConfiguration.ShowTransitionDuration = 500;
        o.SnackbarConfiguration.SnackbarVariant = MudBlazor.Variant.Filled;
    });

    //Feature manager
    builder.Services.AddFeatureManagement();

    //diagnostics
    builder.Services
        .Configure<Lorvomex.Detal.Server.WebApi.Diagnostics.ClientDiagnosticsOptions>(
            builder.Configuration.GetSection("ClientDiagnostics"));
    builder.Services.AddSingleton<Lorvomex.Detal.Server.WebApi.Diagnostics.ClientDiagnosticsStorage>();
    builder.Services.AddHostedService<Lorvomex.Detal.Server.WebApi.Diagnostics.ClientDiagnosticsCleanupService>();

    //auth
    builder.Services.AddAuth(o =>
    {
        // GetRequiredSection throws if the Cookies or Jwt section is absent. The keys come from
        // nameof, so renaming those properties changes the configuration keys that are read.
        o.CookieExpireInHours =
            builder.Configuration.GetRequiredSection("Cookies").GetValue<int>(nameof(Cookies.CookieExpireInHours));
        o.JwtSection = builder.Configuration.GetRequiredSection("Jwt");
        o.JwtAudience = builder.Configuration.GetRequiredSection("Jwt").GetValue<string>(nameof(Jwt.Audience));
        o.JwtIssuer = builder.Configuration.GetRequiredSection("Jwt").GetValue<string>(nameof(Jwt.Issuer));
        o.JwtKey = builder.Configuration.GetRequiredSection("Jwt").GetValue<string>(nameof(Jwt.Key));
    }).BuildPolicy<Permission>();

    //Moduły warstwy domain
    builder.Services.AddDomainCommon();
    builder.Services.AddDomainProducts();
    builder.Services.AddDomainReceipts();
    builder.Services.AddDomainContractors();
    builder.Services.AddDomainPayments();
    builder.Services.AddDomainWarehouse();

    //Automapper
    builder.Services.AddAutoMapper(System.Reflection.Assembly.GetExecutingAssembly());

    //Hosting
    builder.WebHost.ConfigureKestrel((c, o) =>
    {
        // Defaults are created first and Bind overwrites only the keys that are present. Startup
        // then requires at least one of HTTP or HTTPS to be enabled with a positive port.
        var hosting = HostingOptions.Default();
        builder.Configuration.Bind(HostingOptions.Hosting, hosting);

        if (hosting is null || (!hosting.IsHttpEnabled && !hosting.IsHttpsEnabled))
        {
            throw new InvalidHostingConfigurationException("Hosting configuration is not set");
        }

        if (hosting.IsHttpEnabled)
        {
            if (hosting.Http.Port <= 0)
            {
                throw new InvalidHostingConfigurationException("Http port in hosting configuration is invalid");
            }

            o.ListenAnyIP(hosting.Http.Port);
        }

        if (hosting.IsHttpsEnabled)
        {
            if (hosting.Https.Port <= 0)
            {
                throw new InvalidHostingConfigurationException("Https port in hosting configuration is invalid");
            }

            if (string.IsNullOrWhiteSpace(hosting.Https.File))
            {
                throw new InvalidHostingConfigurationException(
                    "Certificate file in hosting configuration is not specified");
            }

            // The certificate is loaded from the configured file, and a password is passed only
            // when one is set.
            o.ListenAnyIP(hosting.Https.Port, e =>
            {
                if (string.IsNullOrEmpty(hosting.Https.Pswd))
                {
                    e.UseHttps(hosting.Https.File);
                }
                else
                {
                    e.UseHttps(hosting.Https.File, hosting.Https.Pswd);
                }
            });
        }
    });

    var app = builder.Build();

    // This first static file middleware runs before authentication, so public assets are served
    // without a login.
    app.UseStaticFiles();
    app.UseRouting();

    app.UseHttpsRedirection();

    app.UseAuthentication();
    app.UseAuthorization();
    app.UseSession();

    // This instance sits after UseAuthentication, so User is populated when it runs.
    // OnPrepareResponse fires only for an existing file: an anonymous request for /ssf/report.pdf
    // gets a redirect to /Profile/Login with an empty body instead of the file, while a missing
    // file falls through to the rest of the pipeline.
    app.UseStaticFiles(new StaticFileOptions()
    {
        FileProvider = new PhysicalFileProvider(
            Path.Combine(app.Environment.ContentRootPath, "SecureStaticFiles")),
        RequestPath = "/ssf",
        OnPrepareResponse = ctx =>
        {
            if (!ctx.Context.User.Identity.IsAuthenticated)
            {
                ctx.Context.Response.Redirect("/Profile/Login");
                ctx.Context.Response.ContentLength = 0;
                ctx.Context.Response.Body = Stream.Null;
            }
        }
    });

    //MinimalAPI
    _MinimalAPI.RegisterMinimalAPI(app);

    //Mvc api
    app.MapControllers();

    // It runs after the static file, authentication and session middleware, so requests answered
    // as static files never reach it. Routed requests pass through it before UseEndpoints executes
    // them.
    app.UseMiddleware<SeriLogMiddleware>();

    app.UseEndpoints(endpoints =>
    {
        endpoints.MapRazorPages();
        endpoints.MapBlazorHub();
    });

    // Any route that matches nothing else renders the _Host page, which hosts the Blazor app.
    app.MapFallbackToPage("/_Host");

    app.UseScheme("pos");

    app.MapPermissions<PermissionGroup, Permission>();

    app.UseConnectionString(
        "Default",
        builder.Configuration.GetConnectionString("Default"),
        Lorvomex.Detal.Server.Shared.WellKnown.Program.PlaceholderRegex);

    // On an installed server, a version mismatch throws DoNotStartServiceException. The handler
    // below logs "App has not started" and the process exits without listening. SQL modules are
    // installed before permissions.
    if (app.IsServerInstalled())
    {
        if (!app.IsExpectedVersion(Lorvomex.Detal.Server.Shared.WellKnown.Program.ExpectedLorvomexVersion))
        {
            throw new DoNotStartServiceException();
        }

        await app.InstallSqlModulesAsync();
        app.InstallPermissions<PermissionGroup, Permission>();
    }

    // This is checked after Build so the password service can resolve dependencies from
    // app.Services. It returns before app.Run, so the server never listens in reset mode, and both
    // y and Y confirm the prompt.
    if (args.Length > 0 && args[0] == "/reset")
    {
        Console.WriteLine("Resetowanie hasła administratora systemu");
        Console.WriteLine("Czy chcesz zmienić hasło administratora systemu [y / n]");
        var response = Console.ReadLine();
        if (response.ToLower().Equals("y"))
        {
            var login = await ChangePasswordService.ChangeAdminPasswordAsync(app.Services);
            Console.WriteLine("Ustawiono hasło <ADMIN_PASSWORD> dla użytkownika " + login);
        }
        return;
    }

    // Blocks until the host shuts down.
    app.Run();
}
catch (InvalidHostingConfigurationException e)
{
    Log.Fatal(e.Message);
    Log.Fatal("App has not started");
}
catch (DoNotStartServiceException)
{
    Log.Fatal("App has not started");
}
catch (Exception e)
{
    Log.Fatal(e, "App has stopped unexpectedly");
}
finally
{
    // Runs on every exit path, including the reset return, so buffered log events are written
    // before the process ends.
    Log.CloseAndFlush();
}
