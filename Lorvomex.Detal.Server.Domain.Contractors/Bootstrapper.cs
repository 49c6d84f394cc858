/*
 * Registers the contractor domain's services on a dependency injection container: a scoped
 * factory, a scoped repository and this assembly's SQL module, returning the same collection so
 * calls can be chained.
 */
using Microsoft.Extensions.DependencyInjection;
using Lorvomex.Detal.DataAccess;
using Lorvomex.Detal.Server.Domain.Contractors.Factories;
using Lorvomex.Detal.Server.Domain.Contractors.Repositories;

namespace Lorvomex.Detal.Server.Domain.Contractors;

public static class Bootstrapper
{
    public static IServiceCollection AddDomainContractors(this IServiceCollection services)
    {
        // A null collection fails at once with ArgumentNullException instead of a
        // NullReferenceException from the first registration.
        if (services is null)
        {
            throw new ArgumentNullException(nameof(services));
        }

        // Scoped lifetime gives one factory and one repository for each service scope.
        services.AddScoped<IContractorFactory, ContractorFactory>();
        services.AddScoped<ContractorRepository>();

        services.AddSqlModule<SqlModule>();
        return services;
    }
}
