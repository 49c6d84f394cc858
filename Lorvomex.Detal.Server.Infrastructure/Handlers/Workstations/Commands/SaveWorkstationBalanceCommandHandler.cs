/*
 * Records a workstation's cash figures: withdrawals, deposits, cash balance and operation date. It
 * does this by inserting or updating a WorkstationBalance through the repository inside a
 * serializable scope. Any exception becomes a failed result that carries its message.
 */
using System;
using System.Data;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Application.Features.Workstations.Commands;
using Lorvomex.Detal.Server.Auth.Services;
using Lorvomex.Detal.Server.Domain.Common.Entities;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Workstations.Commands;

public class SaveWorkstationBalanceCommandHandler : IRequestHandler<SaveWorkstationBalanceCommand, IResult>
{
    private DapperRepository dapperRepository;
    private ICurrentAppUserService currentPrincipalService;

    public SaveWorkstationBalanceCommandHandler(DapperRepository dapperRepository,
        ICurrentAppUserService currentPrincipalService)
    {
        this.dapperRepository = dapperRepository;
        this.currentPrincipalService = currentPrincipalService;
    }

    public async Task<IResult> Handle(SaveWorkstationBalanceCommand request, CancellationToken cancellationToken)
    {
        try
        {
            // A missing user is not rejected here; user?.Id simply leaves CreatedBy and ModifiedBy
            // null.
            var user = currentPrincipalService.User();
            // The single write is wrapped in a scope, and Commit runs only after
            // InsertOrUpdateAsync returns without throwing.
            using var tran = await dapperRepository.BeginScope(IsolationLevel.Serializable);
            
            // The command's Workstation value becomes WorkstationId. InsertOrUpdateAsync decides
            // whether a row is inserted or updated.
            await dapperRepository.InsertOrUpdateAsync(new WorkstationBalance()
            {
                CreatedBy = user?.Id,
                ModifiedBy = user?.Id,
                WorkstationId = request.Workstation,
                Withdrawals = request.Withdrawals,
                Deposits = request.Deposits,
                CashBalance = request.CashBalance,
                OperationDate = request.OperationDate
            });
            
            tran.Commit();

            return Result.Success();
        }
        catch (Exception e)
        {
            return Result.Fail(e.Message);
        }
    }
}
