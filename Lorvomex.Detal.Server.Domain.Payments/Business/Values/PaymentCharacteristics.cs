/*
 * Holds per-workstation payment settings: a document type, series and registry for each payment
 * type, plus withdrawal type and series for cash and card, which corrections use. Every value is
 * nullable. The payment classes read .Value only for the type in use, so an unset entry fails only
 * when it is selected.
 */
namespace Lorvomex.Detal.Server.Domain.Payments.Business.Values
{
    public class PaymentCharacteristics
    {
        public int? CashDocumentType { get; set; }
        public int? CashDocumentSerie { get; set; }
        public int? CashRegistry { get; set; }

        public int? CardDocumentType { get; set; }
        public int? CardDocumentSerie { get; set; }
        public int? CardRegistry { get; set; }

        public int? VoucherDocumentType { get; set; }
        public int? VoucherDocumentSerie { get; set; }
        public int? VoucherRegistry { get; set; }

        public int? GiftCardDocumentType { get; set; }
        public int? GiftCardDocumentSerie { get; set; }
        public int? GiftCardRegistry { get; set; }

        public int? CashDocumentTypeWithdrawal { get; set; }
        public int? CashDocumentSerieWithdrawal { get; set; }
        public int? CardDocumentTypeWithdrawal { get; set; }
        public int? CardDocumentSerieWithdrawal { get; set; }
    }
}
