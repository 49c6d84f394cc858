/*
 * Registers the common domain repositories as scoped services and adds this module's SqlModule,
 * throwing on a null collection.
 */
using Microsoft.Extensions.DependencyInjection;
using Lorvomex.Detal.DataAccess;
using Lorvomex.Detal.Server.Domain.Common.Repositories;

namespace Lorvomex.Detal.Server.Domain.Common;

public static class Bootstrapper
{
    public static IServiceCollection AddDomainCommon(this IServiceCollection services)
    {
        if (services is null)
        {
            throw new ArgumentNullException(nameof(services));
        }

        services.AddScoped<ICommonRepository, CommonRepository>();
        services.AddScoped<IGiftCardRepository, GiftCardRepository>();

        services.AddSqlModule<SqlModule>();
        // Returns the same collection so registrations can be chained.
        return services;
    }
}
