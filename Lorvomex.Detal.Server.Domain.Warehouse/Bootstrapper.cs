/*
 * Registers the warehouse domain's repositories and factories as scoped services, so each scope
 * gets its own instances, then passes SqlModule to the data-access layer's module registration.
 * SqlModule supplies a SQL files namespace, a fixed module identifier, a description and a
 * database version.
 */
using Microsoft.Extensions.DependencyInjection;
using Lorvomex.Detal.DataAccess.Definitions;
using Lorvomex.Detal.Server.Domain.Warehouse.Factories;
using Lorvomex.Detal.Server.Domain.Warehouse.Repository;

namespace Lorvomex.Detal.Server.Domain.Warehouse;

public static class Bootstrapper
{
    /// <summary>
    /// Dependency injection
    /// instancja scoped w momencie tworzenia połączenia i tranzakcji
    /// </summary>
    public static IServiceCollection AddDomainWarehouse(this IServiceCollection services)
    {
        // Throws before any registration, so a null collection never leaves a partial setup.
        if (services == null) throw new ArgumentNullException(nameof(services));

        //rejestracja repositories
        services.AddScoped<IWarehouseDocumentRepository, WarehouseDocumentRepository>();
        services.AddScoped<IWarehouseDocumentCorrectionRepository, WarehouseDocumentCorrectionRepository>();

        //rejestracja factories
        services.AddScoped<ICorrectionRequestFactory, CorrectionRequestFactory>();
        services.AddScoped<IMetadataWarehouseDocumentFactory, MetadataWarehouseDocumentFactory>();
        services.AddScoped<IMetadataWarehouseDocumentPositionFactory, MetadataWarehouseDocumentPositionFactory>();

        //moduł SQL
        DataAccess.Bootstrapper.AddSqlModule<SqlModule>(services);

        // Returns the same collection so that registrations can be chained.
        return services;
    }
}

/// <summary>
/// AddSqlModule receives this type as a generic argument.
/// </summary>
public class SqlModule : SqlModuleDefinition, ISqlModuleDefinition
{
    public SqlModule(DataAccess.Providers.ITableDefinitionContainer tableDefinitionContainer,
        DataAccess.Services.IProcedureCreator procedureCreator, DataAccess.Services.ITableCreator tableCreator)
        : base(tableDefinitionContainer)
    {
    }

    public string SqlFilesNamespace => "Lorvomex.Detal.Server.Domain.Warehouse.Sql";

    /// <summary>
    /// Builds a new Guid from the same literal on every access, so the value stays constant.
    /// </summary>
    public Guid ModuleGuid => new("0AA9164D-FA96-45F5-929A-8B91BEBC7C15");
    public string ModuleDescription => "Moduł magazynu";
    public int DbVersion => 13;
}
