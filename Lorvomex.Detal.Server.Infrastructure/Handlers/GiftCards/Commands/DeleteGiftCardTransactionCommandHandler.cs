/*
 * Deletes a gift card transaction by its id through Dapper, as the MediatR handler for
 * DeleteGiftCardTransactionCommand, and reports success.
 */
using MediatR;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Application.Features.GiftCards.Commands;
using Lorvomex.Detal.Server.Domain.Common.Entities;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.GiftCards.Commands;

public class DeleteGiftCardTransactionCommandHandler : IRequestHandler<DeleteGiftCardTransactionCommand, IResult>
{
    private DapperRepository dapperRepository;

    public DeleteGiftCardTransactionCommandHandler(DapperRepository dapperRepository)
    {
        this.dapperRepository = dapperRepository;
    }

    public async Task<IResult> Handle(DeleteGiftCardTransactionCommand request, CancellationToken cancellationToken)
    {
        // The outcome of DeleteAsync is not inspected, so an id with no matching row still yields
        // Success; only an exception from the call stops it.
        await dapperRepository.DeleteAsync<GiftCardTransaction>(request.GiftCardTransactionId);

        return Result.Success();
    }
}
