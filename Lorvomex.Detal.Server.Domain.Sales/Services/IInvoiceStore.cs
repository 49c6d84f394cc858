/*
 * Fiscalizes a FiscalInvoice, and retrieves one by its integer id; both calls are asynchronous.
 */
using Lorvomex.Detal.Server.Domain.Sales.Business;

namespace Lorvomex.Detal.Server.Domain.Sales.Services
{
    public interface IInvoiceStore
    {
        Task Fiscalize(FiscalInvoice invoice);
        Task<FiscalInvoice> RetrieveFiscalInvoice(int id);
    }
}
