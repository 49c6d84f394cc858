/*
 * SaleDocumentPayment carries one payment settled against a sale document, built from the user,
 * type, value, sale document id and description. Its document type, series and registry are filled
 * afterwards. AddCharacteristics does this for a normal payment, and AddCorrectionCharacteristics
 * does it for a correction. PaymentRepository.IssueAsync then sends these fields, unchanged, to
 * the settlement procedure. Until one of the two methods runs, the three fields stay 0.
 */
using Lorvomex.Detal.Server.Domain.Payments.Business.Values;
using static Lorvomex.Detal.Server.Shared.WellKnown.AppEnums;
using System;

namespace Lorvomex.Detal.Server.Domain.Payments.Business
{
    public class SaleDocumentPayment
    {
        public int UserId { get; private set; }
        public Guid Guid { get; }
        public int SaleDocumentId { get; private set; }
        public int DocumentType { get; private set; }

        public int DocumentSerie { get; private set; }

        public int PaymentRegistry { get; private set; }

        public PaymentType PaymentType { get; private set; }

        public decimal PaymentValue { get; private set; }

        /// <summary>
        /// The description is kept exactly as passed, so a null stays null and goes on to the
        /// repository parameter that way.
        /// </summary>
        public object Description { get; private set; }

        public SaleDocumentPayment(int userId, PaymentType paymentType, decimal paymentValue, int saleDocumentId, string description)
        {
            UserId = userId;
            PaymentType = paymentType;
            PaymentValue = paymentValue;
            SaleDocumentId = saleDocumentId;
            Description = description;
        }

        /// <summary>
        /// This is the same mapping as Payment.AddCharacteristics with an added GiftCard branch.
        /// Other types throw ArgumentOutOfRangeException, and a null setting for the chosen type
        /// throws on .Value.
        /// </summary>
        public void AddCharacteristics(PaymentCharacteristics characteristics)
        {
            DocumentType = PaymentType switch
            {
                PaymentType.Card => characteristics.CardDocumentType.Value,
                PaymentType.Cash => characteristics.CashDocumentType.Value,
                PaymentType.Voucher => characteristics.VoucherDocumentType.Value,
                PaymentType.GiftCard => characteristics.GiftCardDocumentType.Value,
                _ => throw new ArgumentOutOfRangeException(nameof(PaymentType))
            };

            DocumentSerie = PaymentType switch
            {
                PaymentType.Card => characteristics.CardDocumentSerie.Value,
                PaymentType.Cash => characteristics.CashDocumentSerie.Value,
                PaymentType.Voucher => characteristics.VoucherDocumentSerie.Value,
                PaymentType.GiftCard => characteristics.GiftCardDocumentSerie.Value,
                _ => throw new ArgumentOutOfRangeException(nameof(PaymentType))
            };

            PaymentRegistry = PaymentType switch
            {
                PaymentType.Card => characteristics.CardRegistry.Value,
                PaymentType.Cash => characteristics.CashRegistry.Value,
                PaymentType.Voucher => characteristics.VoucherRegistry.Value,
                PaymentType.GiftCard => characteristics.GiftCardRegistry.Value,
                _ => throw new ArgumentOutOfRangeException(nameof(PaymentType))
            };
        }

        /// <summary>
        /// Card takes the card withdrawal document type and series. Every other type, including
        /// Voucher and GiftCard, falls to the cash withdrawal settings. The registry reuses the
        /// ordinary card or cash registry, since there is no withdrawal registry setting.
        /// </summary>
        public void AddCorrectionCharacteristics(PaymentCharacteristics characteristics)
        {
            DocumentType = PaymentType == PaymentType.Card ? characteristics.CardDocumentTypeWithdrawal.Value : characteristics.CashDocumentTypeWithdrawal.Value;
            DocumentSerie = PaymentType == PaymentType.Card ? characteristics.CardDocumentSerieWithdrawal.Value : characteristics.CashDocumentSerieWithdrawal.Value;              
            PaymentRegistry = PaymentType == PaymentType.Card ? characteristics.CardRegistry.Value : characteristics.CashRegistry.Value;
        }
    }
}
