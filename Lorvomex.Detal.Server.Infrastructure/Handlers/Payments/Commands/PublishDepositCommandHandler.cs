/*
 * Records a deposit made by the signed-in user at the current workstation, as a MediatR command.
 * Handle needs both a user and a workstation and fails with UNAUTHORIZED if either is missing. It
 * then opens a repository scope, asks the payment storage to issue the deposit, commits, and turns
 * the returned status into success or DEPOSIT_FAILED_ISSUE.
 */
using MediatR;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Application.Features.Payments.Commands;
using Lorvomex.Detal.Server.Auth.Services;
using Lorvomex.Detal.Server.Domain.Payments.Ports;
using Lorvomex.Detal.Server.Shared.WellKnown;
using Lorvomex.Detal.Server.Shared.Wrappers;
using Lorvomex.Detal.Server.Application.Features;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Payments.Commands;

public class PublishDepositCommandHandler : IRequestHandler<PublishDepositCommand, IResult>
{
    private readonly DapperRepository dapperRepository;
    private readonly ICurrentAppUserService currentAppUserService;
    private readonly ICurrentWorkstationService currentWorkstationService;
    private readonly IPaymentStorage paymentStorage;

    public PublishDepositCommandHandler(DapperRepository dapperRepository, ICurrentAppUserService currentAppUserService, ICurrentWorkstationService currentWorkstationService, IPaymentStorage paymentStorage)
    {
        this.dapperRepository = dapperRepository;
        this.currentAppUserService = currentAppUserService;
        this.currentWorkstationService = currentWorkstationService;
        this.paymentStorage = paymentStorage;
    }


    public async Task<IResult> Handle(PublishDepositCommand request, CancellationToken cancellationToken)
    {
        var user = this.currentAppUserService.User();
        if (user == null)
        {
            return Result.Fail("Unable to authenticate user", ErrorCode.UNAUTHORIZED);
        }

        var workstation = this.currentWorkstationService.Workstation();
        if (workstation == null)
        {
            return Result.Fail("Unable to recognize workstation", ErrorCode.UNAUTHORIZED);
        }

        // The scope is opened before the storage call, and the using declaration disposes it when
        // Handle returns. Commit is reached only if IssueDeposit returns without throwing.
        using var scope = await this.dapperRepository.BeginScope();
        var issueStatus = await this.paymentStorage.IssueDeposit(
            user.Id, workstation.Id, request.AdditionalPaymentMethodId, request.Value,
            request.Description, request.PaymentType);
        // Commit runs for whatever status IssueDeposit returns, so a status other than Issued is
        // still committed. Only the result sent back differs.
        scope.Commit();

        return issueStatus == AppEnums.PaymentStatus.Issued
            ? Result.Success()
            : Result.Fail(ErrorCode.DEPOSIT_FAILED_ISSUE);
    }
}
