/*
 * Sets the fixed AdminPassword on the first user who has the permission to change user
 * permissions, and returns that user's login. Scoped services come from a scope created here, and
 * the change itself goes through a MediatR command. The first match wins, in the order the user
 * procedure returns rows. A failed command, or no qualifying user, throws
 * InvalidOperationException.
 */
using Microsoft.Extensions.DependencyInjection;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Application.Features.Auth.Commands;
using Lorvomex.Detal.Server.Auth.Data;
using Lorvomex.Detal.Server.Auth.Permissions;
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Server.Infrastructure.Services;

/// <summary>
/// Resetowanie hasła administratora systemu z linii poleceń (/reset).
/// </summary>
public static class ChangePasswordService
{
    /// <summary>Hasło ustawiane administratorowi, podawane w komunikacie programu.</summary>
    public const string AdminPassword = "<ADMIN_PASSWORD>";

    /// <summary>
    /// Ustawia hasło <see cref="AdminPassword"/> pierwszemu użytkownikowi z uprawnieniem do zmiany uprawnień użytkowników.
    /// </summary>
    /// <returns>Login użytkownika, któremu zmieniono hasło.</returns>
    public static async Task<string> ChangeAdminPasswordAsync(IServiceProvider serviceProvider)
    {
        // A scope is needed because the repository, permission manager and mediator are resolved
        // as scoped services; they are disposed on return.
        using var scope = serviceProvider.CreateScope();
        var dapperRepository = scope.ServiceProvider.GetRequiredService<DapperRepository>();
        var permissionManager = scope.ServiceProvider.GetRequiredService<IAppUserPermissionManager>();
        var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();

        // A null list from the procedure is treated as empty, which leads to the final "not found"
        // exception.
        var users = await dapperRepository.RetrieveListAsync<UserDto>("pos.ErpUsers_RetrieveAll") ?? new();
        // Users whose AppId is null are never considered.
        foreach (var user in users.Where(x => x.AppId != null))
        {
            var permissions = await permissionManager.RetrieveAsync(user.UserId);
            // The permission must be present and have HasAccess set; a permission entry without
            // access does not qualify.
            if (!permissions.Any(x => x.Permission == Permission.CanChangeUserPermissions && x.HasAccess))
                continue;

            var result = await mediator.Send(new ForceChangeUserPasswordCommand(user.UserId) { NewPassword = AdminPassword });
            if (!result.IsSuccess)
                throw new InvalidOperationException($"Nie udało się zmienić hasła administratora: {result.Message}");

            // Stops after the first user whose password was changed; any later qualifying users
            // are left as they are.
            return user.UserName;
        }

        throw new InvalidOperationException("Nie znaleziono administratora systemu");
    }
}
