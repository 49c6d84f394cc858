/*
 * Registers the payments domain with dependency injection: a scoped payment repository and the SQL
 * module for this domain's tables and migrations.
 */
using Microsoft.Extensions.DependencyInjection;
using System;
using Lorvomex.Detal.DataAccess;
using Lorvomex.Detal.Server.Domain.Payments.Repository;

namespace Lorvomex.Detal.Server.Domain.Payments;

public static class Bootstrapper
{
    public static IServiceCollection AddDomainPayments(this IServiceCollection services)
    {
        // A null collection fails here instead of inside the registration calls.
        if (services is null)
        {
            throw new ArgumentNullException(nameof(services));
        }

        services.AddScoped<IPaymentRepository, PaymentRepository>();

        services.AddSqlModule<SqlModule>();
        
        return services;
    }
}
