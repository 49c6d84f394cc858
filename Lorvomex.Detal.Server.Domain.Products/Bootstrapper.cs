/*
 * Adds the products domain to a service collection by passing its SqlModule to the data-access
 * bootstrapper, then returns the same collection so calls can be chained.
 */
using Microsoft.Extensions.DependencyInjection;
using Lorvomex.Detal.DataAccess;

namespace Lorvomex.Detal.Server.Domain.Products;

public static class Bootstrapper
{
    public static IServiceCollection AddDomainProducts(this IServiceCollection services)
    {
        if (services == null)
            throw new ArgumentNullException(nameof(services));

        Lorvomex.Detal.DataAccess.Bootstrapper.AddSqlModule<SqlModule>(services);

        return services;
    }
}
