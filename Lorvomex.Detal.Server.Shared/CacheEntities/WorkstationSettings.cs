using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Server.Shared.CacheEntities
{
    /// <summary>
    /// Ustawienia stanowiska 
    /// </summary>
    public class WorkstationSettings
    {
        /// <summary>
        /// Magazyn 
        /// </summary>
        public int? WarehouseId { get; set; }

        /// <summary>
        /// Domyślny typ cen 
        /// </summary>
        public LorvomexEnums.SalePriceType? SalePriceTypeId { get; set; }

        /// <summary>
        /// Typ dokumentu 
        /// </summary>
        public int? ReceiptDocumentTypeId { get; set; }

        /// <summary>
        /// Seria dokumentu 
        /// </summary>
        public int? ReceiptDocumentSerieId { get; set; }

        /// <summary>
        /// Jednostka organizacyjna 
        /// </summary>
        public int? ReceiptDepartmentId { get; set; }

        /// <summary>
        /// Rejestr 
        /// </summary>
        public int? ReceiptPaymentRegistryId { get; set; }

        /// <summary>
        /// Forma płatności 
        /// </summary>
        public int? ReceiptPaymentFormId { get; set; }

        /// <summary>
        /// Rodzaj 
        /// </summary>
        public int? ReceiptKindId { get; set; }

        /// <summary>
        /// Katalog 
        /// </summary>
        public int? ReceiptCatalogId { get; set; }

        /// <summary>
        /// Etykieta 
        /// </summary>
        public int? ReceiptMarkerId { get; set; }


        /// <summary>
        /// Typ dokumentu 
        /// </summary>
        public int? InvoiceDocumentTypeId { get; set; }

        /// <summary>
        /// Seria dokumentu 
        /// </summary>
        public int? InvoiceDocumentSerieId { get; set; }

        /// <summary>
        /// Jednostka organizacyjna 
        /// </summary>
        public int? InvoiceDepartmentId { get; set; }

        /// <summary>
        /// Rejestr 
        /// </summary>
        public int? InvoicePaymentRegistryId { get; set; }

        /// <summary>
        /// Forma płatności 
        /// </summary>
        public int? InvoicePaymentFormId { get; set; }

        /// <summary>
        /// Rodzaj 
        /// </summary>
        public int? InvoiceKindId { get; set; }

        /// <summary>
        /// Katalog 
        /// </summary>
        public int? InvoiceCatalogId { get; set; }

        /// <summary>
        /// Etykieta 
        /// </summary>
        public int? InvoiceMarkerId { get; set; }

        /// <summary>
        /// Typ dokumentu 
        /// </summary>
        public int? PaymentCashDocumentTypeId { get; set; }

        /// <summary>
        /// Seria dokumentu 
        /// </summary>
        public int? PaymentCashDocumentSerieId { get; set; }

        /// <summary>
        /// Typ dokumentu 
        /// </summary>
        public int? WithdrawalCashDocumentTypeId { get; set; }

        /// <summary>
        /// Seria dokumentu 
        /// </summary>
        public int? WithdrawalCashDocumentSerieId { get; set; }

        /// <summary>
        /// Rejestr gotówki
        /// </summary>
        public int? CashRegistryId { get; set; }

        /// <summary>
        /// Forma płatności 
        /// </summary>
        public int? CashPaymentFormId { get; set; }

        /// <summary>
        /// Typ dokumentu 
        /// </summary>
        public int? PaymentCardDocumentTypeId { get; set; }

        /// <summary>
        /// Seria dokumentu 
        /// </summary>
        public int? PaymentCardDocumentSerieId { get; set; }

        /// <summary>
        /// Typ dokumentu 
        /// </summary>
        public int? WithdrawalCardDocumentTypeId { get; set; }

        /// <summary>
        /// Seria dokumentu 
        /// </summary>
        public int? WithdrawalCardDocumentSerieId { get; set; }

        /// <summary>
        /// Rejestr
        /// </summary>
        public int? CardRegistryId { get; set; }

        /// <summary>
        /// Forma płatności 
        /// </summary>
        public int? CardPaymentFormId { get; set; }

        /// <summary>
        /// Rejestr
        /// </summary>
        public int? GiftCardRegistryId { get; set; }

        /// <summary>
        /// Forma płatności 
        /// </summary>
        public int? GiftCardPaymentFormId { get; set; }

        /// <summary>
        /// Typ dokumentu 
        /// </summary>
        public int? GiftCardPaymentDocumentTypeId { get; set; }

        /// <summary>
        /// Seria dokumentu 
        /// </summary>
        public int? GiftCardPaymentDocumentSerieId { get; set; }

        /// <summary>
        /// Typ dokumentu 
        /// </summary>
        public int? GiftCardWarehouseDocumentTypeId { get; set; }

        /// <summary>
        /// Seria dokumentu 
        /// </summary>
        public int? GiftCardWarehouseDocumentSerieId { get; set; }

        /// <summary>
        /// Jednostka organizacyjna 
        /// </summary>
        public int? GiftCardWarehouseDocumentDepartmentId { get; set; }

        /// <summary>
        /// Typ dokumentu 
        /// </summary>
        public int? StandaloneWarehouseDocumentTypeId { get; set; }

        /// <summary>
        /// Seria dokumentu 
        /// </summary>
        public int? StandaloneWarehouseDocumentSerieId { get; set; }

        /// <summary>
        /// Jednostka organizacyjna 
        /// </summary>
        public int? StandaloneWarehouseDocumentDepartmentId { get; set; }

        /// <summary>
        /// Rodzaj 
        /// </summary>
        public int? StandaloneWarehouseDocumentKindId { get; set; }

        /// <summary>
        /// Katalog 
        /// </summary>
        public int? StandaloneWarehouseDocumentCatalogId { get; set; }

        /// <summary>
        /// Etykieta 
        /// </summary>
        public int? StandaloneWarehouseDocumentMarkerId { get; set; }

        /// <summary>
        /// Czy wystawiać dokumenty rozchodowe w SD4.KP
        /// </summary>
        public bool IssueWarehouseDocumentEnable { get; set; }

        /// <summary>
        /// Typ dokumentu
        /// </summary>
        [Obsolete("From version 240.12.0 there could be more than one additional payment methods. Therefore additional payment settings were moved to list.")]
        public int? PaymentVoucherDocumentTypeId { get; set; }

        /// <summary>
        /// Seria dokumentu
        /// </summary>
        [Obsolete("From version 240.12.0 there could be more than one additional payment methods. Therefore additional payment settings were moved to list.")]
        public int? PaymentVoucherDocumentSerieId { get; set; }

        /// <summary>
        /// Typ dokumentu
        /// </summary>
        [Obsolete("From version 240.12.0 there could be more than one additional payment methods. Therefore additional payment settings were moved to list.")]
        public int? WithdrawalVoucherDocumentTypeId { get; set; }

        /// <summary>
        /// Seria dokumentu
        /// </summary>
        [Obsolete("From version 240.12.0 there could be more than one additional payment methods. Therefore additional payment settings were moved to list.")]
        public int? WithdrawalVoucherDocumentSerieId { get; set; }

        /// <summary>
        /// Rejestr vouchera
        /// </summary>
        [Obsolete("From version 240.12.0 there could be more than one additional payment methods. Therefore additional payment settings were moved to list.")]
        public int? VoucherRegistryId { get; set; }

        /// <summary>
        /// Dodatkowe ustawienia płatności
        /// </summary>
        public List<AdditionalPayment> AdditionalPaymentSettings { get; set; } = new();

        public class AdditionalPayment
        {
            /// <summary>
            /// Dodatkowa metoda płatności
            /// </summary>
            public int? AdditionalPaymentMethodId { get; set; }

            /// <summary>
            /// Typ dokumentu płatności
            /// </summary>
            public int? PaymentDocumentTypeId { get; set; }

            /// <summary>
            /// Seria dokumentu płatności
            /// </summary>
            public int? PaymentDocumentSerieId { get; set; }

            /// <summary>
            /// Typ dokumentu wypłaty
            /// </summary>
            public int? WithdrawalDocumentTypeId { get; set; }

            /// <summary>
            /// Seria dokumentu wypłaty
            /// </summary>
            public int? WithdrawalDocumentSerieId { get; set; }

            /// <summary>
            /// Rejestr
            /// </summary>
            public int? RegistryId { get; set; }

            /// <summary>
            /// Forma płatności
            /// </summary>
            public int? PaymentFormId { get; set; }
        }
    }
}
