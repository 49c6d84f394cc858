/*
 * Holds an invoice's identity and fiscal data; Fiscalize records the fiscal number and printer
 * number once, and a later call throws InvoiceAlreadyFiscalizedException with the invoice Guid.
 */
namespace Lorvomex.Detal.Server.Domain.Sales.Business;

public class InvoiceAlreadyFiscalizedException(Guid Guid) : Exception($"Invoice {Guid} is already fiscalized.");

public class FiscalInvoice
{
    public FiscalInvoice(Guid Guid, int Id, int FiscalNumber, string FiscalPrinterNumber)
    {
        this.Guid = Guid;
        this.Id = Id;
        this.FiscalNumber = FiscalNumber;
        this.FiscalPrinterNumber = FiscalPrinterNumber;
    }

    public Guid Guid { get; }
    public int Id { get; }
    public int FiscalNumber { get; private set; }
    public string FiscalPrinterNumber { get; private set; }

    public void Fiscalize(int fiscalNumber, string fiscalPrinterNumber)
    {
        // Any positive number counts as fiscalized, so an invoice built with 0 accepts exactly one
        // call.
        if (FiscalNumber > 0)
        {
            throw new InvoiceAlreadyFiscalizedException(Guid);
        }
        else
        {
            FiscalNumber = fiscalNumber;
            FiscalPrinterNumber = fiscalPrinterNumber;
        }
    }
}
