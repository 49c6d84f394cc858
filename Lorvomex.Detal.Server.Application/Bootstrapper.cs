/*
 * Registers MediatR handlers and FluentValidation validators found in this assembly, then changes
 * FluentValidation's global settings, which affect every validator in the process.
 */
using FluentValidation;
using Microsoft.Extensions.DependencyInjection;
using Lorvomex.Detal.Server.Application.Features.Workstations.Queries;
using Lorvomex.Detal.Server.Application.Features.Workstations.Validators;

namespace Lorvomex.Detal.Server.Application;

public static class Bootstrapper
{
    public static IServiceCollection AddApplicationLayer(this IServiceCollection services)
    {
        if (services == null)
            throw new ArgumentNullException(nameof(services));

        services.AddMediatR(c => c.RegisterServicesFromAssembly(typeof(Bootstrapper).Assembly));

        services.AddValidatorsFromAssembly(typeof(Bootstrapper).Assembly!);

        ValidatorOptions.Global.LanguageManager.Enabled = false;

        var org = ValidatorOptions.Global.DisplayNameResolver;

        // Keeps the earlier resolver as a fallback: the raw member name is shown whenever a member
        // exists, otherwise the old resolver decides.
        ValidatorOptions.Global.DisplayNameResolver = (t, m, l) => m != null ? m.Name : org(t, m, l);

        return services;
    }
}
