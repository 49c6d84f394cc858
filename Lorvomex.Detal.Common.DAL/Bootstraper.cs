/*
 * Registers one shared LiteDbContext and a singleton ILiteRepository built on that context's
 * database, so every repository resolved from the container uses the same database instance.
 */
using LiteDB;
using Microsoft.Extensions.DependencyInjection;
using Lorvomex.Detal.Common.DAL.Services;

namespace Lorvomex.Detal.Common.DAL;

public static class Bootstraper
{
    public static IServiceCollection AddCommonDAL(this IServiceCollection services)
    {
        services.AddSingleton<LiteDbContext>();
        services.AddSingleton<ILiteRepository>(x => new LiteRepository(x.GetService<LiteDbContext>().GetDB()));
        return services;
    }
}
