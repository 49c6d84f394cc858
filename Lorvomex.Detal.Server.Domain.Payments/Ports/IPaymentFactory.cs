/*
 * Port for building SaleDocumentPayment objects. A normal payment also accepts an additional
 * payment method id and a gift card release id. A correction takes neither.
 */
using Lorvomex.Detal.Server.Domain.Payments.Business;
using static Lorvomex.Detal.Server.Shared.WellKnown.AppEnums;
using System;
using System.Threading.Tasks;

namespace Lorvomex.Detal.Server.Domain.Payments.Ports;

public interface IPaymentFactory
{
    Task<SaleDocumentPayment> CreateForSaleDocument(int userId, PaymentType paymentType, decimal paymentValue, int saleDocumentId, string saleDocumentCode, DateTime saleDocumentDate, int workstation, int? additionalPaymentMethodId, int? giftCardReleaseId);

    Task<SaleDocumentPayment> CreateForSaleDocumentCorrection(int userId, PaymentType paymentType, decimal paymentValue, int saleDocumentId, string saleDocumentCode, DateTime saleDocumentDate, int workstation);

}
