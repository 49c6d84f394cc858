using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Lorvomex.Detal.DataAccess.Definitions;
using Lorvomex.Detal.DataAccess.Extensions;
using Lorvomex.Detal.DataAccess.Modules;
using Lorvomex.Detal.DataAccess.Modules.ModuleVersion;
using Lorvomex.Detal.DataAccess.Providers;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.DataAccess.Services;

namespace Lorvomex.Detal.DataAccess;

/// <summary>
///     Klasa służąca do konfiguracji i inicjalizacji komponentów warstwy dostępu do danych
/// </summary>
public static class Bootstrapper
{
    /// <summary>
    ///     Dodaje warstwę dostępu do danych.
    /// </summary>
    /// <param name="services"> klasa służąca do dodawania elementów do kontenera serwisów.</param>
    /// <param name="options"> opcje konfiguracji.</param>
    /// <returns>Kolekcja serwisów.</returns>
    public static IServiceCollection AddDataAccessLayer(this IServiceCollection services,
        Action<DataAccessLayerOptions> options)
    {
        if (services == null)
        {
            throw new ArgumentNullException(nameof(services));
        }

        // The callback runs once, here at registration. The name it sets is captured by the
        // factory below and read each time a scope resolves a connection.
        var dataAccessLayerOptions = new DataAccessLayerOptions();
        options(dataAccessLayerOptions);

        // These containers are singletons, so names added at startup through ApplicationServices
        // by UseConnectionString and UseScheme are seen by every later scope.
        services.AddSingleton<ITableDefinitionContainer, TableDefinitionContainer>();
        services.AddSingleton<IConnectionStringContainer, ConnectionStringContainer>();
        services.AddSingleton<ISchemeContainer, SchemeContainer>();
        services.AddTransient<IDbCreator, DbCreator>();
        services.AddTransient<ISchemeCreator, SchemeCreator>();
        services.AddTransient<IProcedureCreator, ProcedureCreator>();
        services.AddTransient<ITableCreator, TableCreator>();
        services.AddTransient<ISqlModulesInstaller, SqlModulesInstaller>();
        // The connection string is looked up once per scope. If the name was never added,
        // including when it was skipped as a placeholder, the factory returns null and consumers
        // receive null.
        services.AddScoped<IConnectionContainer>(p =>
        {
            if (p.GetRequiredService<IConnectionStringContainer>().TryGet(dataAccessLayerOptions.ConnectionStringName,
                    out var connectionString))
            {
                return new ConnectionContainer(connectionString);
            }

            return null;
        });
        services.AddScoped<IDapperRepository, DapperRepository>();
        // This registration is separate from the interface registration above, so within one scope
        // the concrete type and IDapperRepository resolve to two different instances.
        services.AddScoped<DapperRepository>();
        services.AddScoped<GenericRepository>();
        // The built-in version module is always registered, and its repository provides the
        // installed versions that DbCreator reads and saves.
        services.AddSqlModule<SqlModuleModuleVersion>(o =>
        {
            o.AddRepository<IModuleSqlVersionRepository, ModuleSqlVersionRepository>();
        });

        return services;
    }

    /// <summary>
    ///     Dodaje moduł bazy danych do warstwy dostępu do danych.
    /// </summary>
    /// <typeparam name="T">Typ modułu bazy danych.</typeparam>
    /// <param name="services"> kolekcja serwisów.</param>
    /// <param name="options"> opcje konfiguracji.</param>
    /// <returns>kolekcja serwisów.</returns>
    public static IServiceCollection AddSqlModule<T>(this IServiceCollection services, Action<SqlModuleBuilder> options)
        where T : class, ISqlModuleDefinition
    {
        if (services == null)
        {
            throw new ArgumentNullException(nameof(services));
        }

        // AddTransient appends and does not replace. Every call adds one more module definition,
        // and registering the same T twice yields two entries.
        services.AddTransient<ISqlModuleDefinition, T>();
        var sqlModuleBuilder = new SqlModuleBuilder(services);
        options(sqlModuleBuilder);
        return services;
    }

    /// <summary>
    ///     Dodaje moduł bazy danych do warstwy dostępu do danych.
    /// </summary>
    /// <typeparam name="T">Typ modułu bazy danych.</typeparam>
    /// <param name="services">Instancja klasy <see cref="IServiceCollection" />.</param>
    /// <returns>Instancja klasy <see cref="IServiceCollection" />, używana się do podłączania usług.</returns>
    public static IServiceCollection AddSqlModule<T>(this IServiceCollection services)
        where T : class, ISqlModuleDefinition
    {
        if (services == null)
        {
            throw new ArgumentNullException(nameof(services));
        }

        services.AddTransient<ISqlModuleDefinition, T>();
        return services;
    }

    /// <summary>
    ///     Add connection string to the container.
    /// </summary>
    /// <param name="applicationBuilder">
    ///     <see cref="IApplicationBuilder" />
    /// </param>
    /// <param name="name">string value that is name of connection string</param>
    /// <param name="connectionString">string value that connection string itself</param>
    /// <param name="placeholderRegex">Wyrażenie regularne do sprawdzania czy connection string nie jest tylko placeholderem.</param>
    /// <returns>
    ///     <see cref="IApplicationBuilder" />
    /// </returns>
    /// <exception cref="ArgumentNullException">applicationBuilder parameter should not be null.</exception>
    public static IApplicationBuilder UseConnectionString(this IApplicationBuilder applicationBuilder, string name,
        string connectionString, Regex placeholderRegex)
    {
        if (applicationBuilder == null)
        {
            throw new ArgumentNullException(nameof(applicationBuilder));
        }

        // A matching value returns without registering anything. A null connection string makes
        // IsMatch throw ArgumentNullException.
        if (placeholderRegex.IsMatch(connectionString))
        {
            return applicationBuilder;
        }

        // TryAdd fails on a name that is already present. Each connection string name can be
        // registered only once.
        if (!applicationBuilder.ApplicationServices.GetRequiredService<IConnectionStringContainer>()
                .TryAdd(name, connectionString))
        {
            throw new ConnectionStringIsAlreadyRegisteredException();
        }

        return applicationBuilder;
    }

    /// <summary>
    ///     Ustawia scheme bazy danych.
    /// </summary>
    /// <param name="applicationBuilder">
    ///     <see cref="IApplicationBuilder" />
    /// </param>
    /// <param name="schemeName">Nazwa scheme bazy danych.</param>
    /// <returns>
    ///     <see cref="IApplicationBuilder" />
    /// </returns>
    /// <exception cref="ArgumentNullException">Throws when applicationBuilder == null</exception>
    public static IApplicationBuilder UseScheme(this IApplicationBuilder applicationBuilder, string schemeName)
    {
        if (applicationBuilder == null)
        {
            throw new ArgumentNullException(nameof(applicationBuilder));
        }

        var schemeContainer = applicationBuilder.ApplicationServices.GetRequiredService<ISchemeContainer>();
        schemeContainer.Add(schemeName);
        return applicationBuilder;
    }

    /// <summary>
    ///     Wdraża moduły bazy danych. Szuka obiektów typu <see cref="ISqlModuleDefinition" />.
    /// </summary>
    /// <param name="applicationBuilder">
    ///     <see cref="IApplicationBuilder" />
    /// </param>
    /// <returns>
    ///     <see cref="IApplicationBuilder" />
    /// </returns>
    public static IApplicationBuilder InstallSqlModules(this IApplicationBuilder applicationBuilder)
    {
        // This blocks the calling thread until installation finishes. GetResult rethrows the
        // original exception, not an AggregateException.
        return applicationBuilder.InstallSqlModulesAsync().GetAwaiter().GetResult();
    }

    /// <summary>
    ///     Wdraża moduły bazy danych. Szuka obiektów typu <see cref="ISqlModuleDefinition" />.
    /// </summary>
    /// <param name="applicationBuilder">
    ///     <see cref="IApplicationBuilder" />
    /// </param>
    /// <returns>
    ///     <see cref="IApplicationBuilder" />
    /// </returns>
    public static async Task<IApplicationBuilder> InstallSqlModulesAsync(this IApplicationBuilder applicationBuilder)
    {
        if (applicationBuilder == null)
        {
            throw new ArgumentNullException(nameof(applicationBuilder));
        }

        // Installation gets its own scope. Scoped services created while modules install are
        // disposed when this method returns.
        using var scope = applicationBuilder.ApplicationServices.CreateScope();
        await scope.ServiceProvider.GetRequiredService<ISqlModulesInstaller>().Install();
        return applicationBuilder;
    }
}
