/*
 * Wires the authentication module into dependency injection and the request pipeline. AddAuth runs
 * the caller's option callback once and registers the module's SQL tables, its token, session,
 * permission and current-user services, and two cleanup hosted services. It then configures
 * Identity and makes cookies the default scheme, with JWT bearer also registered, and returns an
 * AuthBuilder that adds policies. MapPermissions and InstallPermissions run on the built
 * application, and each resolves its service from a short-lived scope.
 */
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Components.Server.ProtectedBrowserStorage;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Tokens;
using Lorvomex.Detal.DataAccess;
using Lorvomex.Detal.Server.Auth.Abstractions;
using Lorvomex.Detal.Server.Auth.Entities;
using Lorvomex.Detal.Server.Auth.Permissions;
using Lorvomex.Detal.Server.Auth.SecurityStamp;
using Lorvomex.Detal.Server.Auth.Services;
using Lorvomex.Detal.Server.Auth.Utilty;
using System.Text;

namespace Lorvomex.Detal.Server.Auth;

public static class Bootstrapper
{
    /// <summary>
    /// Used when CookieExpireInHours is left at 0.
    /// </summary>
    private const int DEFAULT_COOKIE_EXPIRE_TIME_IN_HOURS = 1;

    public static AuthBuilder AddAuth(this IServiceCollection services, Action<AuthOptions> options)
    {
        if (services is null) throw new ArgumentNullException(nameof(services));
        // The callback runs here, so AuthOptions is read only now and its values are captured by
        // the handler configurations below.
        var op = new AuthOptions();
        options.Invoke(op);

        services.AddSqlModule<SqlModule>();

        services.Configure<JwtOptions>(op.JwtSection);
        services.AddSingleton<IJwtTokenService, JwtTokenService>();

        services.AddSingleton<IPermissionUtils, PermissionUtils>();
        services.AddScoped<IJwtTokenStore, JwtTokenStore>();
        services.AddScoped<IUserSessionStore, UserSessionStore>();
        services.AddScoped<IPermissionInstaller, PermissionInstaller>();
        services.AddScoped<IAppUserPermissionManager, AppUserPermissionManager>();
        services.AddScoped<ProtectedSessionStorage>();
        services.AddScoped<IAppUserSecurityStampManager, AppUserSecurityStampManager>();
        services.AddScoped<IBlazorPrincipalAccessor, BlazorPrincipalAccessor>();
        services.AddScoped<IBackgroudWorkerCurrentUserAccessor, BackgroudWorkerCurrentUserAccessor>();
        services.AddScoped<IBackgroudWorkerCurrentWorkstationAccessor, BackgroudWorkerCurrentWorkstationAccessor>();

        services.AddScoped<ICurrentAppUserService, CurrentAppUserService>();
        services.AddScoped<ICurrentWorkstationService, CurrentWorkstationService>();

        // This is a singleton, unlike the scoped managers around it, so one instance is shared by
        // every request and scope.
        services.AddSingleton<IAppUserSecurityStampContainer, AppUserSecurityStampContainer>();

        services.AddHostedService<RemoveExpiredRefreshTokensService>();
        services.AddHostedService<RemoveExpiredSessionsService>();

        // Every character-class and minimum-length rule is switched off, so Identity puts no
        // composition demands on passwords.
        services.AddIdentityCore<AppUserIdentity>(o =>
        {
            o.Password.RequireDigit = false;
            o.Password.RequiredLength = 0;
            o.Password.RequiredUniqueChars = 0;
            o.Password.RequireLowercase = false;
            o.Password.RequireNonAlphanumeric = false;
            o.Password.RequireUppercase = false;
        }).AddUserStore<AppUserStore>().AddClaimsPrincipalFactory<AppUserClaimsPrincipalFactory>();

        // Cookies handle authenticate and challenge by default, and the JWT bearer handler is
        // consulted only where its scheme is requested by name.
        services.AddAuthentication(o =>
             {
                 o.DefaultScheme = "Cookies";
                 o.DefaultAuthenticateScheme = "Cookies";
                 o.DefaultChallengeScheme = "Cookies";
             })
            .AddJwtBearer(o =>
            {
                o.SaveToken = false;

                // Issuer, audience and signature must all match the configured values, and the
                // signing key is the UTF-8 bytes of JwtKey.
                o.TokenValidationParameters = new()
                {
                    ValidIssuer = op.JwtIssuer,
                    ValidateIssuer = true,

                    ValidAudience = op.JwtAudience,
                    ValidateAudience = true,

                    IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(op.JwtKey)),
                    ValidateIssuerSigningKey = true,
                };
            })
            .AddCookie(o =>
            {
                // With sliding expiration the cookie is reissued once more than half of
                // ExpireTimeSpan has passed, so active users stay signed in.
                o.SlidingExpiration = true;
                o.LoginPath = new PathString("/profile/login");
                o.LogoutPath = new PathString("/profile/logout");
                o.AccessDeniedPath = new PathString("/forbidden/");

                // For example, 0 gives a one-hour cookie and 8 gives eight hours.
                o.ExpireTimeSpan = TimeSpan.FromHours(op.CookieExpireInHours == 0 ? DEFAULT_COOKIE_EXPIRE_TIME_IN_HOURS : op.CookieExpireInHours);
                o.Cookie.Name = ".Lorvomex.Detal.cookie";
                o.Cookie.HttpOnly = true;
                o.Cookie.SameSite = SameSiteMode.Strict;
                // The Secure flag follows the request scheme, so over plain HTTP the cookie is
                // issued without it.
                o.Cookie.SecurePolicy = CookieSecurePolicy.SameAsRequest;
                o.Cookie.IsEssential = true;


                // The cookie handler resolves this events type from the container, which is why it
                // is registered as a scoped service right after.
                o.EventsType = typeof(ValidatePrincipalCookieAuthenticationEvent);
            });

        services.AddScoped<ValidatePrincipalCookieAuthenticationEvent>();

        return new AuthBuilder(services);
    }

    /// <summary>
    /// Builds the group and permission mapping on the singleton IPermissionUtils and returns the
    /// same builder for chaining.
    /// </summary>
    public static IApplicationBuilder MapPermissions<TGroup, TPerm>(this IApplicationBuilder applicationBuilder)
        where TGroup : struct, Enum where TPerm : struct, Enum
    {
        if (applicationBuilder is null) throw new ArgumentNullException(nameof(applicationBuilder));

        using var scope = applicationBuilder.ApplicationServices.CreateScope();

        var permissionsUtils = scope.ServiceProvider.GetRequiredService<IPermissionUtils>();

        permissionsUtils.Map<TGroup, TPerm>();

        return applicationBuilder;
    }

    /// <summary>
    /// IPermissionInstaller is scoped, so a scope is created and disposed around the single Install
    /// call.
    /// </summary>
    public static IApplicationBuilder InstallPermissions<TGroup, TPerm>(this IApplicationBuilder applicationBuilder)
    where TGroup : struct, Enum where TPerm : struct, Enum
    {
        if (applicationBuilder is null) throw new ArgumentNullException(nameof(applicationBuilder));

        using var scope = applicationBuilder.ApplicationServices.CreateScope();

        var permissionsInstaller = scope.ServiceProvider.GetRequiredService<IPermissionInstaller>();

        permissionsInstaller.Install<TGroup, TPerm>();

        return applicationBuilder;
    }
}
