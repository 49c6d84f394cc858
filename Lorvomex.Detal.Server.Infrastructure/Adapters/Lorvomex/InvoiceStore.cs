/*
 * Reads and writes an invoice's fiscal data (fiscal number, printer number) through two pos stored
 * procedures. Reading turns a missing row into an exception instead of returning null.
 */
using System.Data;
using System.Data.SqlClient;
using Lorvomex.Detal.DataAccess.Extensions;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Domain.Sales.Business;
using Lorvomex.Detal.Server.Domain.Sales.Services;

namespace Lorvomex.Detal.Server.Infrastructure.Adapters.Lorvomex;

/// <summary>
/// Odczyt i zapis danych fiskalnych faktury (numer fiskalny, numer drukarki).
/// </summary>
public class InvoiceStore(DapperRepository dapperRepository) : IInvoiceStore
{
    /// <summary>
    /// A null result from pos.Invoices_RetrieveFiscal becomes InvoiceNotFoundException carrying the
    /// id, so callers never receive null.
    /// </summary>
    public async Task<FiscalInvoice> RetrieveFiscalInvoice(int id)
        => await dapperRepository.RetrieveAsync<FiscalInvoice>("pos.Invoices_RetrieveFiscal",
               new List<SqlParameter>().AddParameter("@Id", SqlDbType.Int, id))
           ?? throw new InvoiceNotFoundException(id);

    /// <summary>
    /// Sends the id together with both fiscal fields, the fiscal number as Int and the printer
    /// number as NVarChar.
    /// </summary>
    public Task Fiscalize(FiscalInvoice invoice)
        => dapperRepository.ExecuteProcedureAsync("pos.Invoices_Fiscalize", new List<SqlParameter>()
            .AddParameter("@Id", SqlDbType.Int, invoice.Id)
            .AddParameter("@FiscalNumber", SqlDbType.Int, invoice.FiscalNumber)
            .AddParameter("@FiscalPrinterNumber", SqlDbType.NVarChar, invoice.FiscalPrinterNumber));
}
