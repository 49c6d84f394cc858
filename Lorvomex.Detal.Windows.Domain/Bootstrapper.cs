using Microsoft.Extensions.DependencyInjection;

namespace Lorvomex.Detal.Windows.Domain;

/// <summary>
/// Entry point do rejestracji serwisów warstwy domenowej Windows.
/// </summary>
public static class Bootstrapper
{
    /// <summary>
    /// Rejestruje serwisy warstwy domenowej Windows.
    /// </summary>
    /// <param name="services">Kolekcja serwisów DI.</param>
    /// <returns>Ta sama kolekcja (chainable).</returns>
    public static IServiceCollection AddWindowsDomain(this IServiceCollection services)
    {
        // Extension methods can be called on a null receiver, so a null collection is rejected
        // here with ArgumentNullException.
        ArgumentNullException.ThrowIfNull(services);

        return services;
    }
}
