using Microsoft.Extensions.DependencyInjection;
using Lorvomex.Detal.Server.Domain.Sales.Factories;
using Lorvomex.Detal.Server.Domain.Sales.Repository;

namespace Lorvomex.Detal.Server.Domain.Sales;

public static class Bootstrapper
{
    /// <summary>
    /// Moduł sprzedaży (paragony, faktury, korekty). Nie ma własnych tabel, więc nie rejestruje modułu SQL.
    /// </summary>
    public static IServiceCollection AddDomainReceipts(this IServiceCollection services)
    {
        // Fails fast on a null collection rather than on the first registration.
        if (services is null)
        {
            throw new ArgumentNullException(nameof(services));
        }

        // Scoped, so each scope gets its own repository and factories.
        services.AddScoped<ISaleDocumentRepository, SaleDocumentRepository>();
        services.AddScoped<IMetadataSaleDocumentFactory, MetadataSaleDocumentFactory>();
        services.AddScoped<IMetadataSalePositionFactory, MetadataSalePositionFactory>();

        return services;
    }
}
