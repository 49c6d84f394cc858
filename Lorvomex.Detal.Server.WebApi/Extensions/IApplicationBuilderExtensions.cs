/*
 * Startup checks run against the database named by the "Default" connection string. Each method
 * opens a DI scope only to resolve IConnectionStringContainer, builds a DetalServerGuard from the
 * string and calls its checks. Exceptions are logged through Serilog and turned into a false
 * result instead of escaping.
 */
using System;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Microsoft.Extensions.DependencyInjection;
using Serilog;
using Lorvomex.Detal.DataAccess.Providers;
using Lorvomex.Detal.Server.Infrastructure.Exceptions;
using Lorvomex.Detal.Server.Infrastructure.Services;
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Server.WebApi.Extensions;

public static class IApplicationBuilderExtensions
{
    /// <summary>
    /// Returns true only when a "Default" string exists, does not match the placeholder pattern,
    /// and both CheckConnection and CheckMark return without throwing.
    /// </summary>
    public static bool IsServerInstalled(this IApplicationBuilder applicationBuilder)
    {
        if (applicationBuilder == null) throw new ArgumentNullException(nameof(applicationBuilder));

        try
        {
            using var scope = applicationBuilder.ApplicationServices.CreateScope();
            var connectionStringContainer = scope.ServiceProvider.GetRequiredService<IConnectionStringContainer>();

            if (connectionStringContainer.TryGet("Default", out var connectionString)
                && !Lorvomex.Detal.Server.Shared.WellKnown.Program.PlaceholderRegex.IsMatch(connectionString))
            {
                var guard = new DetalServerGuard(connectionString!);
                
                guard.CheckConnection();
                guard.CheckMark();

                return true;
            }

        }
        catch (DetalServerUnavailableException dsuex)
        {
            // A DetalServerUnavailableException is logged only as a warning and ends in false; any
            // other exception is logged as fatal and also ends in false.
            Log.Warning(dsuex, "Somewhat expected exception occured while checking Lorvomex Detal Api installation status. Could be ignored");
        }
        catch (Exception ex)
        {
            Log.Fatal(ex, "Unexpected exception occured while checking Lorvomex Detal Api installation status");
        }

        return false;
    }


    /// <summary>
    /// Returns true when there is no "Default" string at all, since the version check is then
    /// skipped; unlike IsServerInstalled, the placeholder pattern is not tested here.
    /// </summary>
    public static bool IsExpectedVersion(this IApplicationBuilder applicationBuilder, Version expectedVersion)
    {
        if (applicationBuilder == null) throw new ArgumentNullException(nameof(applicationBuilder));

        try
        {
            using var scope = applicationBuilder.ApplicationServices.CreateScope();
            var connectionStringContainer = scope.ServiceProvider.GetRequiredService<IConnectionStringContainer>();

            if (connectionStringContainer.TryGet("Default", out var connectionString))
            {
                var guard = new DetalServerGuard(connectionString!);

                guard.CheckVersion(expectedVersion);
            }

            return true;
        }
        catch (DetalServerUnavailableException dsuex)
        {
            // Logs the inner exception under the outer exception's message.
            Log.Fatal(dsuex.InnerException, dsuex.Message);
        }
        catch (Exception ex)
        {
            Log.Fatal(ex, "Unexpected exception occured while checking Lorvomex ERP Handel database version");
        }

        return false;
    }
}
