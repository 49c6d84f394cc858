/*
 * Adds the domain services and then AutoMapper to a dependency injection collection, returning the
 * same collection so calls can chain.
 */
using Microsoft.Extensions.DependencyInjection;
using Lorvomex.Detal.Windows.Domain;
using System;

namespace Lorvomex.Detal.Windows.Infrastructure;
public static class Bootstrapper
{
    public static IServiceCollection AddWindowsInfrastructureLayer(this IServiceCollection services)
    {
        if (services is null)
        {
            throw new ArgumentNullException(nameof(services));
        }

        services.AddWindowsDomain();
        // Scans only this assembly for mapping profiles, so profiles in other assemblies are not
        // registered here.
        services.AddAutoMapper(System.Reflection.Assembly.GetExecutingAssembly());

        return services;
    }
}
