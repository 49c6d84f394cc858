/*
 * Sets up an application login for an existing ERP user. The handler looks up the user by name,
 * then loads the matching app user record or starts a blank one. It gives that record a new
 * password hash, an empty card-number hash and a fresh security stamp, and writes it back. It then
 * grants every known permission and registers the new stamp in the security stamp container.
 */
using MediatR;
using System;
using System.Threading;
using System.Threading.Tasks;
using Lorvomex.Detal.Server.Shared.Wrappers;
using Lorvomex.Detal.Server.Application.Features.Setup.Commands;
using Lorvomex.Detal.DataAccess.Extensions;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Auth.Utilty;
using System.Collections.Generic;
using Lorvomex.Detal.Server.Auth.Data;
using Lorvomex.Detal.Server.Auth.Entities;
using Lorvomex.Detal.Server.Auth.Permissions;
using Lorvomex.Detal.Server.Auth.SecurityStamp;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Setup.Command
{
    public class SaveAdminConfigurationCommandHandler : IRequestHandler<SaveAdminConfigurationCommand, IResult>
    {
        private readonly IAppUserPermissionManager appUserPermissionManager;
        private readonly IAppUserSecurityStampContainer appUserSecurityStampContainer;
        private readonly DapperRepository dapperRepository;
        private readonly IPermissionUtils permissionUtils;

        public SaveAdminConfigurationCommandHandler(DapperRepository dapperRepository,
            IAppUserPermissionManager appUserPermissionManager,
            IAppUserSecurityStampContainer appUserSecurityStampContainer,
            IPermissionUtils permissionUtils)
        {
            this.dapperRepository = dapperRepository;
            this.appUserPermissionManager = appUserPermissionManager;
            this.appUserSecurityStampContainer = appUserSecurityStampContainer;
            this.permissionUtils = permissionUtils;
        }

        public async Task<IResult> Handle(SaveAdminConfigurationCommand request, CancellationToken cancellationToken)
        {

            var additionalParameters = new List<System.Data.SqlClient.SqlParameter>();
            additionalParameters.AddParameter(new System.Data.SqlClient.SqlParameter("@UserName", System.Data.SqlDbType.NVarChar) { Value = request.UserName });
            // An unknown user name ends the handler here with a failure that carries no message,
            // before anything is written.
            var erpUser = await dapperRepository.RetrieveAsync<UserDto>("pos.ErpUsers_RetrieveByUserName", additionalParameters);

            if (erpUser is null)
            {
                return Result.Fail();
            }

            additionalParameters = new List<System.Data.SqlClient.SqlParameter>();
            additionalParameters.AddParameter(new System.Data.SqlClient.SqlParameter("@UserId", System.Data.SqlDbType.NVarChar) { Value = erpUser.UserId });
            // When the ERP user has no app user row yet, a new blank AppUser is used, and
            // InsertOrUpdateAsync later stores it as a new record.
            var appUser = await dapperRepository.RetrieveAsync<AppUser>("pos.AppUsers_RetrieveByUserId", additionalParameters) ?? new();

            appUser.PasswordHash = HashPassword.Generate(request.NewPassword);
            // The card-number hash is always reset to the hash of an empty string, so any card
            // previously bound to this user is replaced.
            appUser.CardNumberHash = HashPassword.Generate(string.Empty);
            appUser.SecurityStamp = SecurityStampGenerator.Generate();

            // The user id, creator and modifier are all set to the ERP user's id, which links a
            // newly created record to that ERP account.
            appUser.CreatedBy = appUser.ModifiedBy = appUser.UserId = erpUser.UserId;

            await dapperRepository.InsertOrUpdateAsync(appUser);

            var permissions = permissionUtils.AllPermissions();
            // AddAsync is awaited once per permission in turn, so each grant finishes before the
            // next starts.
            foreach (var item in permissions)
            {
                await appUserPermissionManager.AddAsync(erpUser.UserId, item.Permission);
            }
            // The stamp is registered only after the record is saved, so the container holds the
            // same stamp as the database row.
            appUserSecurityStampContainer.AddOrUpdate(erpUser.UserId, appUser.SecurityStamp);

            return Result.Success();
        }
    }
}
