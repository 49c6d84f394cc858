/*
 * Reads and changes a user's permissions through stored procedures run by DapperRepository. Add
 * and remove look up the permission's Guid on its description attribute and send it along with the
 * user id. Retrieve fetches the user's stored rows and merges them into the full permission list
 * from IPermissionUtils, so the result follows the registry rather than the database.
 */
using Lorvomex.Detal.DataAccess.Extensions;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Auth.Abstractions;
using Lorvomex.Detal.Server.Auth.Data;
using Lorvomex.Detal.Server.Shared.Attributes;
using Lorvomex.Detal.Server.Shared.Utilty;
using Lorvomex.Detal.Server.Shared.WellKnown;
using System.Data;
using System.Data.SqlClient;

namespace Lorvomex.Detal.Server.Auth.Permissions
{
    public class AppUserPermissionManager : IAppUserPermissionManager
    {
        private readonly DapperRepository dapperRepository;
        private readonly IPermissionUtils permissionUtils;

        public AppUserPermissionManager(DapperRepository dapperRepository, IPermissionUtils permissionUtils)
        {
            this.dapperRepository = dapperRepository;
            this.permissionUtils = permissionUtils;
        }

        public async Task AddAsync(int userId, Permission permission)
        {
            // The procedures identify a permission by Guid rather than by enum value, so the Guid
            // from the attribute is what gets sent.
            var descr = permission.GetAttribute<PermissionDescriptionAttribute>();
            var param = new List<SqlParameter>()
                .AddParameter(new SqlParameter("@UserId", SqlDbType.Int) {  Value = userId })
                .AddParameter(new SqlParameter("@PermissionGuid", SqlDbType.UniqueIdentifier) { Value = descr.Guid });

            await dapperRepository.ExecuteProcedureAsync("pos.UserPermissions_Add", param);
        }

        public async Task RemoveAsync(int userId, Permission permission)
        {
            var descr = permission.GetAttribute<PermissionDescriptionAttribute>();
            var param = new List<SqlParameter>()
                .AddParameter(new SqlParameter("@UserId", SqlDbType.Int) { Value = userId })
                .AddParameter(new SqlParameter("@PermissionGuid", SqlDbType.UniqueIdentifier) { Value = descr.Guid });

            // Takes the same two parameters as the add procedure; only the procedure name differs.
            await dapperRepository.ExecuteProcedureAsync("pos.UserPermissions_Remove", param);
        }

        public async Task<IReadOnlyList<AppUserPermission>> RetrieveAsync(int userId)
        {
            var param = new List<SqlParameter>()
                .AddParameter(new SqlParameter("@UserId", SqlDbType.Int) { Value = userId });

            // Holds only the rows the database returns for this user, which may cover just some of
            // the permissions.
            var allPermissions = await dapperRepository.RetrieveListAsync<PermissionAccessDto>("pos.UserPermissions_Retrieve", param);

            // Iterates the registry instead of the rows: permissions with no row come back with
            // HasAccess false, and rows whose Guid is not registered are dropped. If Map has not
            // run, the list is empty.
            return permissionUtils.AllPermissions().Select(x =>
            {
                var permission = x.Permission;
                // A null result set and a missing row both fall back to false. When several rows
                // share a Guid, the first one wins.
                var hasAccess = allPermissions?.FirstOrDefault(y => y.PermissionGuid == x.PermissionGuid)?.HasAccess ?? false;

                return new AppUserPermission(permission, hasAccess);
            }).ToList();
        }
    }
}
