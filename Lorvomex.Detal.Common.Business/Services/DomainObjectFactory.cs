/*
 * Creates domain entities by resolving them from the service provider, so each requested type
 * needs a registration such as those made in AddBusinessDomain.
 */
using Lorvomex.Detal.Common.Business.Abstracts;
using Lorvomex.Detal.Common.Business.Receipt;

namespace Lorvomex.Detal.Common.Business.Services;

/// <summary>
/// Implementacja fabryki obiektów domenowych
/// </summary>
public class DomainObjectFactory(IServiceProvider serviceProvider) : IDomainObjectFactory
{
    private readonly IServiceProvider _serviceProvider = serviceProvider;

    public T Create<T>() where T : BusinessEntity
    {
        // GetService returns null for an unregistered type rather than throwing.
        return (T)_serviceProvider.GetService(typeof(T));
    }
}
