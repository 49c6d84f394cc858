/*
 * Carries one fiscal invoice line as plain settable data behind IFiscalReceiptPosition; nothing
 * here computes or checks VAT, price or quantity against one another.
 */
using Lorvomex.Detal.Common.Application.Interfaces;

namespace Lorvomex.Detal.Common.Business.Receipt;

public class FiscalInvoicePosition : IFiscalReceiptPosition
{
    public String VatRateCode { get; set; }

    public decimal VatRateValue { get; set; }

    public decimal VatValue { get; set; }

    public String ProductName { get; set; }

    public decimal Price { get; set; }

    public decimal DiscountValueGross { get; set; }

    public decimal Quantity { get; set; }

    public String FiscalName { get; set; }
}
