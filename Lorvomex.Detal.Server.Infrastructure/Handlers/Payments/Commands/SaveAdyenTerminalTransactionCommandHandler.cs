/*
 * Stores an Adyen terminal transaction reference for the signed-in user. Handle rejects the
 * request when no user is resolved, then inserts or updates an AdyenTerminalRequest built from the
 * request's transaction guid, service id and POI id, stamped with the server's local time.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Lorvomex.Detal.Server.Application.Features.Payments.Commands;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Auth.Services;
using Lorvomex.Detal.Server.Domain.Payments.Entities;
using Lorvomex.Detal.Server.Shared.Wrappers;
using Lorvomex.Detal.Server.Application.Features;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Payments.Commands;

internal class SaveAdyenTerminalTransactionCommandHandler : IRequestHandler<SaveAdyenTerminalTransactionCommand, IResult>
{
    private readonly DapperRepository dapperRepository;
    private readonly ICurrentAppUserService currentPrincipalService;
    private readonly ILogger<SaveAdyenTerminalTransactionCommandHandler> logger;

    public SaveAdyenTerminalTransactionCommandHandler(DapperRepository dapperRepository,
        ICurrentAppUserService currentPrincipalService,
        ILogger<SaveAdyenTerminalTransactionCommandHandler> logger)
    {
        this.dapperRepository = dapperRepository;
        this.currentPrincipalService = currentPrincipalService;
        this.logger = logger;
    }

    public async Task<IResult> Handle(SaveAdyenTerminalTransactionCommand request, CancellationToken cancellationToken)
    {
        var user = currentPrincipalService.User();
        if (user == null)
            return Result.Fail("Unable to authenticate user", ErrorCode.UNAUTHORIZED);

        // A count of zero or less from the insert counts as failure; this message carries no error
        // code, unlike the authentication failure.
        if (await InsertAdyenTransaction(request, user.Id) <= 0)
            return Result.Fail("Error occured while saving transaction data");

        return Result.Success();
    }

    private async Task<int> InsertAdyenTransaction(SaveAdyenTerminalTransactionCommand request, int userId)
    {
        // TransactionDate comes from the server clock at save time, not from the request, so it
        // records when the row was written.
        return await dapperRepository.InsertOrUpdateAsync(new AdyenTerminalRequest
        {
            TransactionGuid = request.TransactionGuid,
            ServiceId = request.ServiceId,
            PoiId = request.PoiId,
            TransactionDate = DateTime.Now
        });
    }
}
