using Microsoft.Extensions.Logging;
using Lorvomex.Detal.DataAccess.Extensions;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Shared.Attributes;
using Lorvomex.Detal.Server.Shared.Utilty;
using Lorvomex.Detal.Server.Shared.WellKnown;
using System.Data;
using System.Data.SqlClient;

namespace Lorvomex.Detal.Server.Auth.Permissions
{
    /// <summary>
    /// Inserts permission groups and permissions the database lacks, matched by attribute Guid;
    /// rows that already exist are left unchanged.
    /// </summary>
    public class PermissionInstaller : IPermissionInstaller
    {
        private readonly DapperRepository dapperRepository;
        private readonly ILogger<PermissionInstaller> logger;
        private readonly IPermissionUtils permissionUtils;

        public PermissionInstaller(DapperRepository dapperRepository, ILogger<PermissionInstaller> logger, IPermissionUtils permissionUtils)
        {
            this.dapperRepository = dapperRepository;
            this.logger = logger;
            this.permissionUtils = permissionUtils;
        }

        /// <summary>
        /// Groups go first because each permission insert sends its group's Guid. Any exception is
        /// logged and swallowed, so the caller carries on; whatever was inserted before the failure
        /// stays.
        /// </summary>
        public void Install<TGroup, TPerm>() where TGroup : struct, Enum where TPerm : struct, Enum
        {
            try
            {
                this.InstallGroups<TGroup>();
                this.InstallPermissions<TPerm>();
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Instalacja uprawnień została przerwana");
            }
        }

        private void InstallGroups<T>() where T : struct, Enum
        {
            // Existence is decided by the group Guid alone, so renaming a member or changing its
            // Name neither adds a duplicate nor updates the stored row.
            bool IsExist(T group)
            {
                var descr = group.GetAttribute<PermissionGroupDescriptionAttribute>();

                var param = new List<SqlParameter>()
                    .AddParameter(new SqlParameter("@Guid", SqlDbType.UniqueIdentifier) { Value = descr.Guid });

                return dapperRepository.ExecuteProcedure<bool>("pos.PermissionGroups_IsExists", param);
            }

            void CreateGroup(T group)
            {
                var descr = group.GetAttribute<PermissionGroupDescriptionAttribute>();

                // Code is the enum member name exactly as written.
                var nonQueryParams = new List<SqlParameter>()
                    .AddParameter(new SqlParameter("@Guid", SqlDbType.UniqueIdentifier) { Value = descr.Guid })
                    .AddParameter(new SqlParameter("@Name", SqlDbType.NVarChar) { Value = descr.Name })
                    .AddParameter(new SqlParameter("@Code", SqlDbType.NVarChar) { Value = group.ToString() })
                    .AddParameter(new SqlParameter("@Owner", SqlDbType.NVarChar) { Value = descr.Owner });

                dapperRepository.ExecuteProcedure("pos.PermissionGroups_Insert", nonQueryParams);
            }

            var allGropups = Enum.GetValues<T>();

            foreach (var group in allGropups)
            {
                // Check and insert are separate procedure calls, one pair per group.
                if (!IsExist(group))
                {
                    CreateGroup(group);
                    logger.LogInformation("Grupa uprawnień {group} została dodana", group);
                    continue;
                }

                logger.LogInformation("Grupa uprawnień {group} już istnieje", group);
            }
        }

        private void InstallPermissions<T>() where T : struct, Enum
        {
            // Same rule as for groups: only the permission Guid decides whether it exists.
            bool IsExist(T permission)
            {
                var descr = permission.GetAttribute<PermissionDescriptionAttribute>();

                var param = new List<SqlParameter>()
                    .AddParameter(new SqlParameter("@Guid", SqlDbType.UniqueIdentifier) { Value = descr.Guid });

                return dapperRepository.ExecuteProcedure<bool>("pos.Permissions_IsExists", param);
            }

            void CreatePermission(T permission)
            {
                var permDescr = permission.GetAttribute<PermissionDescriptionAttribute>();
                // The permission's Group should already be installed by InstallGroups, since its
                // Guid is sent as @GroupGuid.
                var groupDescr = permDescr.Group.GetAttribute<PermissionGroupDescriptionAttribute>();

                // The code comes from CreateCode, e.g. member X is stored as POS_X; TPerm is cast
                // to Permission for that call.
                var nonQueryParams = new List<SqlParameter>()
                    .AddParameter(new SqlParameter("@GroupGuid", SqlDbType.UniqueIdentifier) { Value = groupDescr.Guid })
                    .AddParameter(new SqlParameter("@Name", SqlDbType.NVarChar) { Value = permDescr.Name })
                    .AddParameter(new SqlParameter("@Code", SqlDbType.NVarChar) { Value = permissionUtils.CreateCode((Permission)(object)permission) })
                    .AddParameter(new SqlParameter("@Guid", SqlDbType.UniqueIdentifier) { Value = permDescr.Guid })
                    .AddParameter(new SqlParameter("@Description", SqlDbType.NVarChar) { Value = permDescr.Description });

                dapperRepository.ExecuteProcedure("pos.Permissions_Insert", nonQueryParams);
            }

            var allPermissions = Enum.GetValues<T>();

            foreach (var permission in allPermissions)
            {
                if (!IsExist(permission))
                {
                    CreatePermission(permission);
                    logger.LogInformation("Uprawnienie {permission} zostało dodane", permission);
                    continue;
                }

                logger.LogInformation("Uprawnienie {permission} już istnieje", permission);
            }
        }
    }
}
