/*
 * Builds a real service container from the domain bootstrapper extensions and checks that they
 * register what the domain needs. Logging, an empty configuration and feature management are added
 * before the bootstrappers so that their registrations can be resolved. The test asserts six
 * distinct SQL module GUIDs and resolves each listed repository and factory. For one factory it
 * only checks that a registration exists.
 */
using Lorvomex.Detal.DataAccess;
using Lorvomex.Detal.DataAccess.Definitions;
using Lorvomex.Detal.Server.Domain.Common;
using Lorvomex.Detal.Server.Domain.Common.Repositories;
using Lorvomex.Detal.Server.Domain.Contractors;
using Lorvomex.Detal.Server.Domain.Contractors.Factories;
using Lorvomex.Detal.Server.Domain.Contractors.Repositories;
using Lorvomex.Detal.Server.Domain.Payments;
using Lorvomex.Detal.Server.Domain.Payments.Repository;
using Lorvomex.Detal.Server.Domain.Products;
using Lorvomex.Detal.Server.Domain.Sales;
using Lorvomex.Detal.Server.Domain.Sales.Factories;
using Lorvomex.Detal.Server.Domain.Sales.Repository;
using Lorvomex.Detal.Server.Domain.Warehouse;
using Lorvomex.Detal.Server.Domain.Warehouse.Factories;
using Lorvomex.Detal.Server.Domain.Warehouse.Repository;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.FeatureManagement;
using Xunit;

namespace Lorvomex.Detal.Server.Domain.Tests;

public class RegistrationTests
{
    [Fact]
    public void DomainBootstrappers_RegisterModulesRepositoriesAndFactories()
    {
        var services = new ServiceCollection().AddLogging().AddSingleton<IConfiguration>(new ConfigurationBuilder().Build());
        services.AddFeatureManagement();
        services.AddDataAccessLayer(o => o.ConnectionStringName = "Default")
            .AddDomainCommon().AddDomainProducts().AddDomainReceipts().AddDomainContractors().AddDomainPayments().AddDomainWarehouse();
        // Resolving from a scope allows scoped registrations; GetRequiredService throws for any
        // type that is unregistered or whose dependencies cannot be built.
        using var scope = services.BuildServiceProvider().CreateScope();
        var provider = scope.ServiceProvider;

        // Counting distinct GUIDs rather than registrations means a module registered twice would
        // not raise the count.
        Assert.Equal(6, provider.GetServices<ISqlModuleDefinition>().Select(m => m.ModuleGuid).Distinct().Count());
        foreach (var type in new[] { typeof(ICommonRepository), typeof(IGiftCardRepository), typeof(IContractorFactory), typeof(ContractorRepository),
                     typeof(IPaymentRepository), typeof(ISaleDocumentRepository), typeof(IMetadataSalePositionFactory),
                     typeof(IWarehouseDocumentRepository), typeof(IWarehouseDocumentCorrectionRepository), typeof(ICorrectionRequestFactory),
                     typeof(IMetadataWarehouseDocumentFactory) })
            Assert.NotNull(provider.GetRequiredService(type));
        Assert.Contains(services, d => d.ServiceType == typeof(IMetadataSaleDocumentFactory)); // potrzebuje portów z Lorvomex.Detal.Server.Infrastructure
    }
}
