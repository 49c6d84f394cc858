/*
 * Registers the business domain in dependency injection: the receipt types and the domain object
 * factory as transient, plus MediatR handlers scanned from the assembly that holds this class.
 */
using Microsoft.Extensions.DependencyInjection;
using Lorvomex.Detal.Common.Business.Receipt;
using Lorvomex.Detal.Common.Business.Services;
using Lorvomex.Detal.Common.Business.ValueObjects;
using System.Reflection;

namespace Lorvomex.Detal.Common.Business;

public static class Bootstrapper
{
    /// <summary>
    /// Dodaje wszystkie serwisy i manadżery
    /// </summary>
    public static IServiceCollection AddBusinessDomain(this IServiceCollection services)
    {
        // Transient lifetime means each resolution, including each DomainObjectFactory.Create
        // call, returns a new instance.
        services.AddTransient<ReceiptPosition>();
        services.AddTransient<IDomainObjectFactory, DomainObjectFactory>();
        services.AddTransient<ReceiptDocument>();
        services.AddTransient<IReceiptPositionList, ReceiptPositionList>();

        //ADD MEDIATR
        services.AddMediatR(c => c.RegisterServicesFromAssembly(Assembly.GetExecutingAssembly()));

        return services;
    }
}
