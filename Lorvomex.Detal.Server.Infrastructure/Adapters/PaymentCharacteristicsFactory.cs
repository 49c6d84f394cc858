/*
 * Builds the payment characteristics (document types, series and registries for each payment kind)
 * for one workstation from its cached settings. Card, cash, gift card and withdrawal values come
 * straight from the workstation settings. Voucher values come from the additional payment entry
 * whose method id matches the requested one. PaymentFactory calls this for every sale and
 * correction payment it creates.
 */
using System.Linq;
using System.Threading.Tasks;
using Lorvomex.Detal.Server.Domain.Payments.Business.Values;
using Lorvomex.Detal.Server.Domain.Payments.Ports;
using Lorvomex.Detal.Server.Infrastructure.Cache;

namespace Lorvomex.Detal.Server.Infrastructure.Adapters;
public class PaymentCharacteristicsFactory : IPaymentCharacteristicsFactory
{
    private readonly IWorkstationCache workstationCache;

    public PaymentCharacteristicsFactory(IWorkstationCache workstationCache)
    {
        this.workstationCache = workstationCache;
    }

    /// <summary>
    /// Awaits the cache, which may query and build the settings on a miss. If the settings come
    /// back null, every property of the result is null. If the requested id has no matching
    /// additional entry, only the three voucher properties are null.
    /// </summary>
    public async Task<PaymentCharacteristics> RetrievePaymentCharacteristicsForWorkstation(int workstationId, int? additionalPaymentMethodId)
    {
        var settings = await workstationCache.GetSettings(workstationId);

        // FirstOrDefault takes the first matching entry, so if the settings hold two entries for
        // the same method id, the later one is ignored.
        var additionalConfig = settings?.AdditionalPaymentSettings?.FirstOrDefault(x => x.AdditionalPaymentMethodId == additionalPaymentMethodId);

        return new()
        {
            CardDocumentType = settings?.PaymentCardDocumentTypeId,
            CardDocumentSerie = settings?.PaymentCardDocumentSerieId,
            CardRegistry = settings?.CardRegistryId,
            CashDocumentType = settings?.PaymentCashDocumentTypeId,
            CashDocumentSerie = settings?.PaymentCashDocumentSerieId,
            CashRegistry = settings?.CashRegistryId,
            VoucherDocumentType = additionalConfig?.PaymentDocumentTypeId,
            VoucherDocumentSerie = additionalConfig?.PaymentDocumentSerieId,
            VoucherRegistry = additionalConfig?.RegistryId,
            GiftCardDocumentType= settings?.GiftCardPaymentDocumentTypeId,
            GiftCardDocumentSerie = settings?.GiftCardPaymentDocumentSerieId,
            GiftCardRegistry = settings?.GiftCardRegistryId,
            CashDocumentTypeWithdrawal = settings?.WithdrawalCashDocumentTypeId,
            CashDocumentSerieWithdrawal = settings?.WithdrawalCashDocumentSerieId,
            CardDocumentTypeWithdrawal=settings?.WithdrawalCardDocumentTypeId,
            CardDocumentSerieWithdrawal = settings?.WithdrawalCardDocumentSerieId,
        };
    }
}
