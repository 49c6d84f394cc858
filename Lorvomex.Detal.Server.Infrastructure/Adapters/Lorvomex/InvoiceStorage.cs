/*
 * Writes sales invoices and invoice corrections into storage in a fixed order. The metadata
 * factory builds an empty document, and the sale document repository buffers it and returns XML
 * from which the document number is read. The factory then builds the publishable form from the
 * numbered document, which is buffered again, issued, and followed by a DR document call.
 * Corrections also link the new record to the corrected document and delete its hm.tr rows with
 * raw SQL between the two buffer writes.
 */
using Microsoft.Extensions.Logging;
using Lorvomex.Detal.DataAccess.Extensions;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Domain.Sales.Business;
using Lorvomex.Detal.Server.Domain.Sales.Exceptions;
using Lorvomex.Detal.Server.Domain.Sales.Factories;
using Lorvomex.Detal.Server.Domain.Sales.Ports;
using Lorvomex.Detal.Server.Domain.Sales.Repository;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Lorvomex.Detal.Server.Application.Features;

namespace Lorvomex.Detal.Server.Infrastructure.Adapters.Lorvomex;

public class InvoiceStorage(ILogger<InvoiceStorage> logger, IMetadataSaleDocumentFactory saleDocumentFactory, ISaleDocumentRepository saleDocumentRepository, IDapperRepository dapperRepository)
    : IInvoiceStorage
{
    private readonly ILogger<InvoiceStorage> logger = logger;
    private readonly IMetadataSaleDocumentFactory saleDocumentFactory = saleDocumentFactory;
    private readonly ISaleDocumentRepository saleDocumentRepository = saleDocumentRepository;
    private readonly IDapperRepository dapperRepository = dapperRepository;

    /// <summary>
    /// The number comes only from the XML returned by the first buffer write, so publishing cannot
    /// start before it; nothing here undoes earlier writes when a later step throws.
    /// </summary>
    public async Task<IssuedInvoice> IssueInvoice(Invoice invoice)
    {
        var emptyInvoice = await this.saleDocumentFactory.New(invoice);
        // The ?? throw stops a null XML result before DocumentNumber.CreateFromXml is reached.
        var emptyInvoiceXml = await this.saleDocumentRepository.AddDocumentToBufferAsync(emptyInvoice) ?? throw new CannotCreateSaleDocumentException("Could not create empty invoice", ErrorCode.INVOICE_NEW_EMPTY_FAILED);
        var issuedInvoice = new IssuedInvoice(invoice, DocumentNumber.CreateFromXml(emptyInvoiceXml));

        this.logger.LogInformation("Poprawnie utworzono nową fakturę o id {idDk}", issuedInvoice.Number.Id);
        // Publish receives the invoice carrying the id read from the first XML, so the publishable
        // form is built with that number.
        var invoiceToPublish = await this.saleDocumentFactory.Publish(issuedInvoice);
        var publishedInvoice = await this.saleDocumentRepository.AddDocumentToBufferAsync(invoiceToPublish);

        if (publishedInvoice == null)
        {
            throw new CannotCreateSaleDocumentException("Could not add invoice to buffer", ErrorCode.INVOICE_ADD_BUFFER_FAILED);
        }

        this.logger.LogInformation("Poprawnie zapisano do bufora fakturę o id {idDk}", issuedInvoice.Number.Id);

        // Issuing passes false and runs only after the published form was buffered without a null
        // result; the DR document follows with the same id.
        await this.saleDocumentRepository.IssueAsync(issuedInvoice.Number.Id, false);
        this.logger.LogInformation("Poprawnie wystawiono fakturę o id {idDk}", issuedInvoice.Number.Id);

        await this.saleDocumentRepository.AddDrDocumentAsync(issuedInvoice.Number.Id);

        return issuedInvoice;
    }

    public async Task<IssuedInvoiceCorrection> IssueInvoiceCorrection(InvoiceCorrection invoiceCorrection)
    {
        var emptyInvoice = await this.saleDocumentFactory.New(invoiceCorrection);
        var emptyInvoiceXml = await this.saleDocumentRepository.AddDocumentToBufferAsync(emptyInvoice) ?? throw new CannotCreateSaleDocumentException("Could not create empty sale document correction", ErrorCode.SALE_DOCUMENT_CORRECTION_NEW_EMPTY_FAILED);
        var issuedDocumentCorrection = new IssuedInvoiceCorrection(invoiceCorrection, DocumentNumber.CreateFromXml(emptyInvoiceXml));

        this.logger.LogInformation("Poprawnie utworzono nową korektę dokumentu sprzedaży o id {idDk}", issuedDocumentCorrection.Number.Id);

        // Sets iddokkoryg on the new correction's hm.dk row to CorrectedDocumentId, e.g.
        // correction 120 correcting invoice 95 gets iddokkoryg = 95; it needs the id from the
        // first buffer XML, so it cannot move earlier.
        await this.dapperRepository.ExecuteCommandAsync("UPDATE hm.dk SET iddokkoryg = @invoiceId WHERE id = @invoiceCorrectionId", new List<System.Data.SqlClient.SqlParameter>()
            .AddParameter("@invoiceId", SqlDbType.Int, invoiceCorrection.CorrectedDocumentId)
            .AddParameter("@invoiceCorrectionId", SqlDbType.Int, issuedDocumentCorrection.Number.Id));


        // Removes the hm.tr rows owned by the new correction with owner_base 16 before the
        // publishable form is built and buffered again.
        await this.dapperRepository.ExecuteCommandAsync("DELETE FROM hm.tr WHERE owner_id = @invoiceCorrectionId AND owner_base = 16", new List<System.Data.SqlClient.SqlParameter>()
            .AddParameter("@invoiceCorrectionId", SqlDbType.Int, issuedDocumentCorrection.Number.Id));


        var IssuedInvoiceCorrectionToPublish = await this.saleDocumentFactory.Publish(issuedDocumentCorrection);
        var publishedInvoiceCorrection = await this.saleDocumentRepository.AddDocumentToBufferAsync(IssuedInvoiceCorrectionToPublish);

        if (publishedInvoiceCorrection == null)
        {
            // Unlike the other failures here, this error code is passed as the literal 81400.
            throw new CannotCreateSaleDocumentException("Could not add sale document correction to buffer", 81400);
        }

        this.logger.LogInformation("Poprawnie zapisano do bufora korektę dokumentu sprzedaży o id {idDk}", issuedDocumentCorrection.Number.Id);

        await this.saleDocumentRepository.IssueCorrectionAsync(issuedDocumentCorrection.Number.Id, false);
        this.logger.LogInformation("Poprawnie wystawiono korektę dokumentu sprzedaży o id {idDk}", issuedDocumentCorrection.Number.Id);

        await this.saleDocumentRepository.AddDrDocumentAsync(issuedDocumentCorrection.Number.Id);

        return issuedDocumentCorrection;
    }
}
