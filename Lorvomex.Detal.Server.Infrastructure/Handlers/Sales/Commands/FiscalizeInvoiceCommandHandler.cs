/*
 * Marks an invoice as fiscalized. Inside a serializable scope it loads the invoice from the store,
 * has the domain object record the fiscal number and the printer number, writes the invoice back
 * and commits. The two known domain exceptions are turned into failed results.
 */
namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Sales.Commands;

using System.Data;
using Application.Features.Sales.Commands;
using DataAccess.Repositories;
using Domain.Sales.Business;
using Domain.Sales.Services;
using MediatR;
using Shared.Wrappers;
using Lorvomex.Detal.Server.Application.Features;

public class FiscalizeInvoiceCommandHandler : IRequestHandler<FiscalizeInvoiceCommand, IResult>
{
    private IDapperRepository dapperRepository;
    private IInvoiceStore invoiceStore;

    public FiscalizeInvoiceCommandHandler(IDapperRepository dapperRepository, IInvoiceStore invoiceStore)
    {
        this.dapperRepository = dapperRepository;
        this.invoiceStore = invoiceStore;
    }

    public async Task<IResult> Handle(FiscalizeInvoiceCommand request, CancellationToken cancellationToken)
    {
        try
        {
            // Commit runs only after the store write succeeds. Any exception thrown before that
            // point leaves the scope to be disposed without Commit having been called.
            using (var scope = await this.dapperRepository.BeginScope(IsolationLevel.Serializable))
            {
                FiscalInvoice invoice = await this.invoiceStore.RetrieveFiscalInvoice(request.Id);
                invoice.Fiscalize(request.FiscalNumber, request.FiscalPrinterNumber);
                await this.invoiceStore.Fiscalize(invoice);
                scope.Commit();
                return Result.Success();
            }
        }
        catch (InvoiceNotFoundException ex)
        {
            // Only these two exception types are mapped to results here; any other exception
            // reaches the caller.
            return Result.Fail(ex.Message, ErrorCode.NOT_FOUND);
        }
        catch (InvoiceAlreadyFiscalizedException ex)
        {
            return Result.Fail(ex.Message, ErrorCode.INVOICE_ALREADY_FISCALIZED);
        }
    }
}
