/*
 * Registers the client-side auth services and the named HTTP clients. AddAuth returns a builder
 * whose BuildPolicy adds one authorization policy per entry decoded from an enum. After the
 * service provider is built, InstallPermissions loads the permission list into the singleton
 * PermissionUtils. Scoped services created in a scope read that list when they are constructed, so
 * the install step has to come first.
 */
using System;
using System.Net.Http;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Lorvomex.Detal.Client.Auth.Middleware;
using Lorvomex.Detal.Client.Auth.Providers;
using Lorvomex.Detal.Client.Auth.Services;
using Lorvomex.Detal.Client.Auth.Utility;
using Lorvomex.Detal.Server.Shared.Utilty;

namespace Lorvomex.Detal.Client.Auth
{
    public static class Bootstrapper
    {
        public class AuthBuilder
        {
            private readonly IServiceCollection services;

            public AuthBuilder(IServiceCollection services)
            {
                this.services = services;
            }
            #region [ Private fields ]

            /// <summary>
            /// Set once policies are registered, so later BuildPolicy calls on the same builder
            /// return without adding the policies again.
            /// </summary>
            private bool policyAdded;

            #endregion

            #region Methods

            public AuthBuilder BuildPolicy<T>()
                where T : Enum
            {
                if (policyAdded)
                    return this;
                services.AddAuthorizationCore(o =>
                {
                    foreach (var policy in PolicyDecoder.Decode<T>())
                    {
                        o.AddPolicy(policy.Name, b =>
                        {
                            // The claim value is the policy's Guid in upper-case string form, so a
                            // token's prm claim must carry that exact text to satisfy the policy.
                            b.RequireClaim("prm", policy.Guid.ToString().ToUpper());
                            b.RequireAuthenticatedUser();
                        });
                    }
                });
                policyAdded = true;
                return this;
            }

            #endregion
        }

        public static AuthBuilder AddAuth(this IServiceCollection services)
        {
            if (services is null)
                throw new ArgumentNullException(nameof(services));

            services.AddScoped<JwtAuthHeadersHandler>();
            services.AddScoped<AuthenticationStateProvider, JwtAuthStateProvider>();
            // Resolves the scoped AuthenticationStateProvider and casts it, so both registrations
            // give back the same JwtAuthStateProvider instance within a scope.
            services.AddScoped<IJwtAuthStateProvider>(p =>
                (JwtAuthStateProvider) p.GetRequiredService<AuthenticationStateProvider>());
            services.AddScoped<IUserPermissionManager, UserPermissionManager>();
            // The validator registration returns the scope's IUserPermissionManager instance, so
            // HasAccess sees the permissions set by NotifyTokenChanged.
            services.AddScoped<IUserPermissionValidator>(p =>
                p.GetRequiredService<IUserPermissionManager>());
            // Singletons: the stored tokens and the installed permission list are shared by every
            // scope.
            services.AddSingleton<ITokenContainer, TokenContainer>();
            services.AddSingleton<IPermissionUtils, PermissionUtils>();
            return new AuthBuilder(services);
        }

        /// <summary>
        /// This step is needed to bind permissions to API endpoints into code
        /// </summary>
        /// <typeparam name="TPerm">Permissions enum type</typeparam>
        public static IServiceProvider InstallPermissions<TPerm>(this IServiceProvider serviceProvider)
            where TPerm : struct, Enum
        {
            if (serviceProvider is null)
                throw new ArgumentNullException(nameof(serviceProvider));

            // Install fills the singleton list that each UserPermissionManager copies in its
            // constructor, so this must run before any manager is resolved.
            var service = serviceProvider.GetRequiredService<IPermissionUtils>();
            service.Install<TPerm>();
            return serviceProvider;
        }

        /// <summary>
        /// This httpClient can be used for apis that need authentication.
        /// </summary>
        public static IHttpClientBuilder AddAuthHttpClient(this IServiceCollection services)
        {
            if (services is null)
                throw new ArgumentNullException(nameof(services));

            var builder = services.AddHttpClient("LorvomexDetal")
                .ConfigurePrimaryHttpMessageHandler(p => p.GetRequiredService<JwtAuthHeadersHandler>());
            return builder;
        }

        /// <summary>
        /// This http client is used for apis that don't need any authentication.
        /// </summary>
        public static IHttpClientBuilder AddPublicHttpClient(this IServiceCollection services)
        {
            if (services is null)
                throw new ArgumentNullException(nameof(services));

            // No handler is attached, so requests from "LorvomexDetal" public go out without the
            // bearer header.
            var builder = services.AddHttpClient("LorvomexDetalPublic");
            return builder;
        }
    }
}
