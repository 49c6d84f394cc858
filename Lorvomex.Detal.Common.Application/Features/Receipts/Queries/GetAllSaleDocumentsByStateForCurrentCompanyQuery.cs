namespace Lorvomex.Detal.Common.Application.Features.Receipts.Queries;

/// <summary>Dokumenty sprzedaży bieżącej firmy zapisane lokalnie w danym stanie wysyłki</summary>
public record GetAllSaleDocumentsByStateForCurrentCompanyQuery(SaleDocumentSendState State)
    : IRequest<IResult<GetAllSaleDocumentsByStateForCurrentCompanyQuery.Response>>
{
    public record Response(List<Response.SaleDocument> SaleDocuments)
    {
        /// <summary>
        /// Voucher is 999, outside the 1–4 sequence. CreditCard and AnyOther are aliases, so they
        /// compare equal to Voucher and AdditionalPayment, and ToString may return either name.
        /// </summary>
        public enum PaymentType
        {
            Card = 1,
            Cash = 2,
            AdditionalPayment = 3,
            GiftCard = 4,
            Voucher = 999,

            CreditCard = Voucher,
            AnyOther = AdditionalPayment,
        }

        public class SaleDocument
        {
            public int Id { get; set; }
            public int? CompanyId { get; set; }
            public Guid? Guid { get; set; }
            public DateTime IssueDateUtc { get; set; }
            public string? BuyerNIP { get; set; }
            public string? BuyerPESEL { get; set; }
            public int? BuyerId { get; set; }
            public string? DocumentNumber { get; set; }
            public int? FiscalNumber { get; set; }
            public string? FiscalPrinterNumber { get; set; }
            public decimal ValueNet { get; set; }
            public decimal ValueGross { get; set; }
            public decimal ValueVat { get; set; }
            public SaleDocumentSendState State { get; set; }
            public DateTime? LastProcessingDate { get; set; }
            public List<Position> Positions { get; set; } = new();
            public List<Payment> Payments { get; set; } = new();

            /// <summary>
            /// Reuses the position shape of AddNewSaleDocumentCommand, so read documents carry the
            /// same position fields that were saved.
            /// </summary>
            public class Position : Commands.AddNewSaleDocumentCommand.Position { }

            public class Payment
            {
                public PaymentType PaymentType { get; set; }
                public decimal PaymentValue { get; set; }
                public int? AdditionalPaymentMethodId { get; set; }
            }
        }
    }
}
