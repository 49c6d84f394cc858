/*
 * Creates SaleDocumentPayment objects for sale documents and their corrections. Each payment gets
 * a description built from the document code and date, plus the workstation's payment
 * characteristics fetched through IPaymentCharacteristicsFactory. Gift card sale payments also
 * read the gift card release through the Dapper repository to append its card number. Sale
 * payments apply the characteristics for the chosen additional payment method through
 * AddCharacteristics. Corrections pass no method and use AddCorrectionCharacteristics.
 */
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Domain.Common.Entities;
using Lorvomex.Detal.Server.Domain.Payments.Business;
using Lorvomex.Detal.Server.Domain.Payments.Ports;
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Server.Infrastructure.Adapters;
public class PaymentFactory : IPaymentFactory
{
    private readonly IPaymentCharacteristicsFactory paymentCharacteristicsFactory;
    private readonly DapperRepository dapperRepository;

    public PaymentFactory(IPaymentCharacteristicsFactory paymentCharacteristicsFactory, DapperRepository dapperRepository)
    {
        this.paymentCharacteristicsFactory = paymentCharacteristicsFactory;
        this.dapperRepository = dapperRepository;
    }
    public async Task<SaleDocumentPayment> CreateForSaleDocument(int userId, AppEnums.PaymentType paymentType, decimal paymentValue, int saleDocumentId, string saleDocumentCode, DateTime saleDocumentDate, int workstation, int? additionalPaymentMethodId,int? giftCardReleaseId)
    {
        // The date is formatted as yyyy-MM-dd with any time of day dropped, so code PA/12 gives
        // "Nr dok:PA/12; z dnia:" followed by that date.
        string description = $"Nr dok:{saleDocumentCode}; z dnia:{saleDocumentDate:yyyy-MM-dd}";

        // For a gift card payment, giftCardReleaseId must have a value, because .Value throws
        // InvalidOperationException when it is null. If no release is found, the description is
        // left without the card number.
        if(paymentType== AppEnums.PaymentType.Gift)
        {
           var giftCard= await dapperRepository.RetrieveAsync<GiftCardRelease>(giftCardReleaseId.Value);
            if (giftCard!=null)
            {
                description = description + $"; Pł. kartą podarunkową {giftCard.CardNumber}";
            }
        }


        SaleDocumentPayment payment = new(userId, paymentType, paymentValue, saleDocumentId, description);

        // Characteristics are attached after the payment is constructed, so the description and
        // amount do not depend on the workstation settings.
        var characteristics = await paymentCharacteristicsFactory.RetrievePaymentCharacteristicsForWorkstation(workstation, additionalPaymentMethodId);
        payment.AddCharacteristics(characteristics);
       
        return payment;
    }

    public async Task<SaleDocumentPayment> CreateForSaleDocumentCorrection(int userId, AppEnums.PaymentType paymentType, decimal paymentValue, int saleDocumentId, string saleDocumentCode, DateTime saleDocumentDate, int workstation)
    {
        string description = $"Nr dok:{saleDocumentCode}; z dnia:{saleDocumentDate:yyyy-MM-dd}";

        SaleDocumentPayment payment = new(userId, paymentType, paymentValue, saleDocumentId, description);

        // Unlike sales, corrections pass no additional payment method id, and the values are
        // applied through AddCorrectionCharacteristics instead of AddCharacteristics.
        var characteristics = await paymentCharacteristicsFactory.RetrievePaymentCharacteristicsForWorkstation(workstation, null);
        payment.AddCorrectionCharacteristics(characteristics);

        return payment;
    }
}
