/*
 * Issues receipts and receipt corrections through the sale-document repository. Both methods
 * follow the same order. The factory builds an empty document, which is added to the buffer, and
 * the number parsed from the XML response becomes the document's identity. The factory then builds
 * a publication from the numbered document, which is buffered again, and the document is finally
 * issued and passed to AddDrDocumentAsync. A null response from either buffering step raises
 * CannotCreateSaleDocumentException. Corrections also run two direct SQL commands between
 * numbering and publishing.
 */
using Lorvomex.Detal.DataAccess.Extensions;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Domain.Sales.Business;
using Lorvomex.Detal.Server.Domain.Sales.Exceptions;
using Lorvomex.Detal.Server.Domain.Sales.Factories;
using Lorvomex.Detal.Server.Domain.Sales.Ports;
using Lorvomex.Detal.Server.Domain.Sales.Repository;
using Microsoft.Extensions.Logging;
using System.Data;
using System.Data.SqlClient;
using Lorvomex.Detal.Server.Application.Features;

namespace Lorvomex.Detal.Server.Infrastructure.Adapters.Lorvomex;
public class ReceiptStorage : IReceiptStorage
{
    private readonly ILogger<ReceiptStorage> logger;
    private readonly IMetadataSaleDocumentFactory saleDocumentFactory;
    private readonly ISaleDocumentRepository saleDocumentRepository;
    private readonly IDapperRepository dapperRepository;


    public ReceiptStorage(ILogger<ReceiptStorage> logger, IMetadataSaleDocumentFactory saleDocumentFactory, ISaleDocumentRepository saleDocumentRepository, IDapperRepository dapperRepository)
    {
        this.logger = logger;
        this.saleDocumentFactory = saleDocumentFactory;
        this.saleDocumentRepository = saleDocumentRepository;
        this.dapperRepository = dapperRepository;
    }


    public async Task<IssuedReceipt> IssueReceipt(Receipt receipt)
    {
        // The first buffering call creates the document, and its response XML is the only source
        // of the id used by every later step, so it must come first.
        var meta = await saleDocumentFactory.New(receipt);
        var responseXml = await saleDocumentRepository.AddDocumentToBufferAsync(meta) ?? throw new CannotCreateSaleDocumentException("Could not create empty receipt", ErrorCode.RECEIPT_NEW_EMPTY_FAILED);
        var issuedReceipt = new IssuedReceipt(receipt, DocumentNumber.CreateFromXml(responseXml));

        logger.LogInformation("Poprawnie utworzono nowy paragon o id {idDk}", issuedReceipt.Number.Id);

        // Publish receives the issued receipt, so the publication can only be built once the
        // number is known.
        var publication = await saleDocumentFactory.Publish(issuedReceipt);

        if (await saleDocumentRepository.AddDocumentToBufferAsync(publication) == null)
            throw new CannotCreateSaleDocumentException("Could not add receipt to buffer", ErrorCode.RECEIPT_ADD_BUFFER_FAILED);

        logger.LogInformation("Poprawnie zapisano do bufora paragon o id {idDk}", issuedReceipt.Number.Id);

        // The remaining calls are not checked for a result; if one throws, the document has
        // already been buffered and nothing here removes it.
        await saleDocumentRepository.IssueAsync(issuedReceipt.Number.Id, true);

        logger.LogInformation("Poprawnie wystawiono paragon o id {idDk}", issuedReceipt.Number.Id);

        await saleDocumentRepository.AddDrDocumentAsync(issuedReceipt.Number.Id);

        return issuedReceipt;
    }

    public async Task<IssuedReceiptCorrection> IssueReceiptCorrection(ReceiptCorrection receiptCorrection)
    {
        var meta = await saleDocumentFactory.New(receiptCorrection);
        var responseXml = await saleDocumentRepository.AddDocumentToBufferAsync(meta) ?? throw new CannotCreateSaleDocumentException("Could not create empty sale document correction", ErrorCode.SALE_DOCUMENT_CORRECTION_NEW_EMPTY_FAILED);
        var issuedDocumentCorrection = new IssuedReceiptCorrection(receiptCorrection, DocumentNumber.CreateFromXml(responseXml));

        logger.LogInformation("Poprawnie utworzono nową korektę dokumentu sprzedaży o id {idDk}", issuedDocumentCorrection.Number.Id);

        // Links the new correction's row in hm.dk to the corrected receipt through iddokkoryg,
        // using the id taken from the correction's response XML.
        var parameters = new List<SqlParameter>()
            .AddParameter("@receiptId", SqlDbType.Int, receiptCorrection.CorrectedDocumentId)
            .AddParameter("@receiptCorrectionId", SqlDbType.Int, issuedDocumentCorrection.Number.Id);

        await dapperRepository.ExecuteCommandAsync("UPDATE hm.dk SET iddokkoryg = @receiptId WHERE id = @receiptCorrectionId", parameters);

        // The list is rebuilt because the delete takes only the correction id.
        parameters = new List<SqlParameter>()
            .AddParameter("@receiptCorrectionId", SqlDbType.Int, issuedDocumentCorrection.Number.Id);

        // Removes hm.tr rows owned by the correction with owner_base 16; this runs before the
        // publication is built and buffered.
        await dapperRepository.ExecuteCommandAsync("DELETE FROM hm.tr WHERE owner_id = @receiptCorrectionId AND owner_base = 16", parameters);

        var publication = await saleDocumentFactory.Publish(issuedDocumentCorrection);

        if (await saleDocumentRepository.AddDocumentToBufferAsync(publication) == null)
            throw new CannotCreateSaleDocumentException("Could not add sale document correction to buffer", 81400);

        logger.LogInformation("Poprawnie zapisano do bufora korektę dokumentu sprzedaży o id {idDk}", issuedDocumentCorrection.Number.Id);

        // Corrections use IssueCorrectionAsync rather than IssueAsync; the remaining steps mirror
        // IssueReceipt.
        await saleDocumentRepository.IssueCorrectionAsync(issuedDocumentCorrection.Number.Id, true);

        logger.LogInformation("Poprawnie wystawiono korektę dokumentu sprzedaży o id {idDk}", issuedDocumentCorrection.Number.Id);

        await saleDocumentRepository.AddDrDocumentAsync(issuedDocumentCorrection.Number.Id);

        return issuedDocumentCorrection;
    }
}
