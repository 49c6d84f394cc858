/*
 * Records a spend against a released gift card, as the MediatR handler for
 * AddGiftCardTransactionCommand. Handle checks, in order, that a current user and a current
 * workstation can be resolved, failing with 401 if either is missing. It then loads the release by
 * id, failing with 404 if it is absent, and reads the card balance by the release's card number.
 * Only when that balance covers the requested value does it insert a transaction row stamped with
 * the user id and the current time, and return its new id.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Application.Features.GiftCards.Commands;
using Lorvomex.Detal.Server.Auth.Services;
using Lorvomex.Detal.Server.Domain.Common.Entities;
using Lorvomex.Detal.Server.Domain.Common.Repositories;
using Lorvomex.Detal.Server.Shared.Wrappers;
using Lorvomex.Detal.Server.Application.Features;


namespace Lorvomex.Detal.Server.Infrastructure.Handlers.GiftCards.Commands;

public class AddGiftCardTransactionCommandHandler : IRequestHandler<AddGiftCardTransactionCommand,
    IResult<AddGiftCardTransactionCommand.Response>>
{

    private readonly ILogger<AddGiftCardTransactionCommandHandler> logger;
    private readonly ICurrentAppUserService currentPrincipalService;
    private readonly ICurrentWorkstationService currentWorkstationService;
    private readonly IGiftCardRepository giftCardRepository;
    private readonly DapperRepository dapperRepository;

    public AddGiftCardTransactionCommandHandler(
        ILogger<AddGiftCardTransactionCommandHandler> logger,
        ICurrentAppUserService currentPrincipalService,
        ICurrentWorkstationService currentWorkstationService,
        IGiftCardRepository giftCardRepository,
        DapperRepository dapperRepository)
    {
        this.currentPrincipalService = currentPrincipalService;
        this.currentWorkstationService = currentWorkstationService;
        this.giftCardRepository = giftCardRepository;
        this.logger = logger;
        this.dapperRepository = dapperRepository;
    }

    /// <inheritdoc />
    public async Task<IResult<AddGiftCardTransactionCommand.Response>> Handle(
        AddGiftCardTransactionCommand request,
        CancellationToken cancellationToken)
    {

        var currentUser = currentPrincipalService.User();
        if (currentUser == null)
        {
            return Result<AddGiftCardTransactionCommand.Response>.Fail(
                "Unable to authenticate user", 401);
        }

        // Only the user id is stored on the transaction, yet a missing workstation still rejects
        // the request before any data is read.
        var currentWorkstation = currentWorkstationService.Workstation();
        if (currentWorkstation == null)
        {
            return Result<AddGiftCardTransactionCommand.Response>.Fail(
                "Unable to recognize workstation", 401);
        }

        // The release is fetched by its id through Dapper, and its CardNumber is the key used for
        // the balance lookup below.
        var giftCardRelease = await dapperRepository.RetrieveAsync<GiftCardRelease>(request.GiftCardReleaseId);

        if (giftCardRelease == null)
        {
            return Result<AddGiftCardTransactionCommand.Response>.Fail(
                $"Unable to find gift card release with id {request.GiftCardReleaseId}", 404);
        }

        var giftCardBalance = await giftCardRepository.GetBalanceByCardNumber(giftCardRelease.CardNumber);

        // The comparison is strict: a balance of 50.00 against a value of 50.00 passes, while
        // 50.00 against 60.00 fails with the gift-card error code rather than a status number.
        if (giftCardBalance.CardBalance < request.TransactionValue)
        {
            return Result<AddGiftCardTransactionCommand.Response>.Fail(
                $"The balance of the gift card {giftCardBalance.CardBalance:n2} is insufficient to complete the payment {request.TransactionValue:n2}",
                ErrorCode.GIFT_CARD_INSUFFICIENT_BALANCE);
        }


        // The insert runs only after every check has passed, and the id it yields becomes the
        // response payload.
        var id = await InsertGiftCardTransaction(request, currentUser.Id);

        return Result<AddGiftCardTransactionCommand.Response>.Success(
            new AddGiftCardTransactionCommand.Response(id));
    }

    private async Task<int> InsertGiftCardTransaction(AddGiftCardTransactionCommand request, int userId)
    {
        logger.LogInformation(
            "Rozpoczęto dodawanie transakcji do wydania karty {GiftCardReleaseId} o kwocie {TransactionValue}",
            request.GiftCardReleaseId, request.TransactionValue);
        // TransactionDate comes from DateTime.Now, so it holds the server's local time rather than
        // UTC.
        return await dapperRepository.InsertOrUpdateAsync(new GiftCardTransaction
        {
            GiftCardReleaseId = request.GiftCardReleaseId,
            Value = request.TransactionValue,
            TransactionBy = userId,
            TransactionDate = DateTime.Now
        });
    }
}
