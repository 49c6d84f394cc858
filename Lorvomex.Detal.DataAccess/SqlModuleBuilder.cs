using Microsoft.Extensions.DependencyInjection;
namespace Lorvomex.Detal.DataAccess;

/// <summary>
/// Konstruktor modułu bazy danych.
/// </summary>
public class SqlModuleBuilder
{
    private readonly IServiceCollection services;

    /// <summary>
    /// The constructor is internal, so instances come only from AddSqlModule.
    /// </summary>
    internal SqlModuleBuilder(IServiceCollection services)
    {
        this.services = services;
    }

    /// <summary>
    /// Dodaje repozytorium do warstwy dostępu do danych.
    /// </summary>
    /// <typeparam name="T">
    ///     Interfejs repozytorium.
    /// </typeparam>
    /// <typeparam name="K">
    ///     Typ repozytorium.
    /// </typeparam>
    /// <returns>Builder modułu</returns>
    public SqlModuleBuilder AddRepository<T, K>() where T: class where K : class, T
    {        
        // The repository is transient, so each resolution gets a new instance. Registering the
        // same interface again adds a second entry, and the last one wins for single resolution.
        services.AddTransient<T, K>();
        return this;
    }
}
