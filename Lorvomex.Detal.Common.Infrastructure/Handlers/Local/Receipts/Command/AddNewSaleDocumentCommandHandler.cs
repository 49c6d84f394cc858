/*
 * Maps a new sale document command to a SaleDocument, stamps it with the current company's id,
 * inserts it via LiteDB and returns the new id. Exceptions are logged and returned as a failed
 * result.
 */
using LiteDB;
using Lorvomex.Detal.Common.DAL.DTO;
namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Local.Receipts.Command;

public class AddNewSaleDocumentCommandHandler(
    IMapper mapper,
    ILogger<AddNewSaleDocumentCommandHandler> logger,
    ICurrentCompanyService currentCompanyService,
    LiteDB.ILiteRepository repository
    ) : IRequestHandler<AddNewSaleDocumentCommand, IResult<AddNewSaleDocumentCommand.Response>>
{
    public async Task<IResult<AddNewSaleDocumentCommand.Response>> Handle(AddNewSaleDocumentCommand request, CancellationToken cancellationToken)
    {
        try
        {
            var document = mapper.Map<SaleDocument>(request);
            // The company comes from the current session, not the request, so each document is
            // tied to whichever company is selected. This CompanyId is the value the company
            // delete handler matches on.
            document.CompanyId = currentCompanyService.CompanyId;

            var documentId = repository.Insert(document);
            // A null or non-positive id is treated as a failed insert.
            if (documentId.IsNull || documentId.AsInt32 <= 0)
                return await Result<AddNewSaleDocumentCommand.Response>.FailAsync();

            return await Result<AddNewSaleDocumentCommand.Response>.SuccessAsync(new AddNewSaleDocumentCommand.Response { Id = documentId.AsInt32 });
        }
        catch (Exception e)
        {
            logger.LogError(e, $"Wystąpił błąd podczas obsługiwania {nameof(AddNewSaleDocumentCommand)}");
            return await Result<AddNewSaleDocumentCommand.Response>.FailAsync(e.Message);
        }
    }
}
