/*
 * Turns a permission enum into authorization policies for the service collection that AddAuth
 * configured, and adds them at most once per builder instance.
 */
using Microsoft.Extensions.DependencyInjection;
using Lorvomex.Detal.Server.Auth.Utilty;

namespace Lorvomex.Detal.Server.Auth;

public class AuthBuilder
{
    private readonly IServiceCollection services;
    private bool policyAdded;

    public AuthBuilder(IServiceCollection services)
    {
        this.services = services;
    }

    /// <summary>
    /// Each enum value becomes a policy named after the value, and that policy needs an
    /// authenticated user with a "prm" claim equal to the value's upper-cased Guid. Later calls add
    /// nothing, even with a different enum.
    /// </summary>
    public AuthBuilder BuildPolicy<T>() where T : Enum
    {
        if (policyAdded)
        {
            return this;
        }

        services.AddAuthorization(o =>
            {
                foreach (var policy in PolicyDecoder.Decode<T>())
                {
                    o.AddPolicy(policy.Name, b =>
                    {
                        b.RequireClaim("prm", policy.Guid.ToString().ToUpper());
                        b.RequireAuthenticatedUser();
                    });
                }
            });

        policyAdded = true;

        return this;
    }
}
