/*
 * Deletes a workstation, but only for an authenticated caller who holds the workstation-settings
 * delete permission. The handler gets the current user and looks for the permission's Guid in that
 * user's permission list. It then runs two stored procedures inside one serializable scope: the
 * first removes the additional payment method settings for the workstation id, and the second
 * removes the workstation itself. Any exception, including one from the user lookup, becomes a
 * failed result that carries the exception message.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Application.Features.Workstations.Commands;
using Lorvomex.Detal.Server.Auth.Abstractions;
using Lorvomex.Detal.Server.Auth.Services;
using Lorvomex.Detal.Server.Shared.Utilty;
using Lorvomex.Detal.Server.Shared.Wrappers;
using Lorvomex.Detal.Server.Application.Features;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Workstations.Commands;

public class DeleteWorkstationCommandHandler : IRequestHandler<DeleteWorkstationCommand, IResult>
{
    private DapperRepository dapperRepository;
    private ICurrentAppUserService currentAppUserService;

    public DeleteWorkstationCommandHandler(DapperRepository dapperRepository,
        ICurrentAppUserService currentAppUserService)
    {
        this.dapperRepository = dapperRepository;
        this.currentAppUserService = currentAppUserService;
    }

    public async Task<IResult> Handle(DeleteWorkstationCommand request, CancellationToken cancellationToken)
    {
        try
        {
            CurrentAppUser currentAppUser = this.currentAppUserService.User();
            if (currentAppUser == null)
            {
                return Result.Fail("Nie można uwierzytelnić użytkownika.", ErrorCode.UNAUTHORIZED);
            }

            // The Guid is read from the PermissionDescriptionAttribute on the enum member, so the
            // check compares identifiers, not names.
            Guid permissionGuid =
                Shared.WellKnown.Permission.WorkstationsModule_WorkstationsSettingsDelete.GetAttribute<Shared.Attributes.PermissionDescriptionAttribute>().Guid;
            if (!currentAppUser.Permissions.Any(x => x == permissionGuid))
            {
                return Result.Fail("Użytkownik nie ma uprawnień do wykonania operacji.", ErrorCode.UNSUFFICIENT_PERMISSION);
            }


            // Both deletions share this scope. If either procedure throws, control jumps to the
            // catch and Commit is never called.
            using var scope = await dapperRepository.BeginScope(IsolationLevel.Serializable);

            // Payment method settings tied to the workstation are removed before the workstation
            // row itself.
            await dapperRepository.ExecuteProcedureAsync("pos.WorkstationAdditionalPaymentMethodSettings_DeleteByWorkstationId", new[]
                {
                    new SqlParameter("@WorkstationId", SqlDbType.Int) { Value = request.Id }
                });
            await dapperRepository.ExecuteProcedureAsync("pos.Workstations_Delete", new[]
            {
                new SqlParameter("@Id", SqlDbType.Int) { Value = request.Id }
            });

            scope.Commit();

            return Result.Success();
        }
        catch (Exception e)
        {
            return Result.Fail(e.Message);
        }
    }
}
