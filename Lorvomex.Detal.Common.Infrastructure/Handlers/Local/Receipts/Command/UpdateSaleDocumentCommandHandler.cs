/*
 * Loads a sale document by id, records the processing time, sets its send state and, when one is
 * given, a new Guid, then writes it back. A missing document or an exception yields a failed
 * result.
 */
using LiteDB;
using Lorvomex.Detal.Common.DAL.DTO;
using Lorvomex.Detal.Common.Application.Features.Receipts.Commands;

namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Local.Receipts.Command;

public class UpdateSaleDocumentCommandHandler(ILiteRepository repository, ILogger<UpdateSaleDocumentCommandHandler> logger) : IRequestHandler<UpdateSaleDocumentCommand,IResult<Unit>>
{
    #region IRequestHandler<UpdateSaleDocumentCommand, IResult<Unit>> Members

    public async Task<IResult<Unit>> Handle(UpdateSaleDocumentCommand request, CancellationToken cancellationToken)
    {
        try
        {
            // When no document has this id, SingleById returns null, which is turned into a
            // failure message instead of an exception.
            var document = repository.SingleById<SaleDocument>(request.Id);
            if (document is null)
                return Result<Unit>.Fail($"Nie udało się pobrać paragonu o id {request.Id}");

            // The timestamp is local time. NewSendState is cast straight to ReceiptSendState with
            // no range check here, and the Guid is replaced only when NewGuid has a value.
            document.LastProcessingDate = DateTime.Now;
            document.State = (ReceiptSendState)request.NewSendState;
            if (request.NewGuid is not null)
                document.Guid = request.NewGuid.Value;
            // Update replaces the whole stored document with this modified copy.
            repository.Update(document);
                
            return await Result<Unit>.SuccessAsync();
        }
        catch (Exception e)
        {
            logger.LogError(e, "Wystąpił błąd podczas obsługiwania UpdateSaleDocumentStateCommand");
            return Result<Unit>.Fail(e.Message);
        }
    }

    #endregion
}
