/*
 * Maps a sale's payments, or a correction's refund type, to the registry id and payment form id
 * set up in the workstation settings. Resolve answers only when every positive payment shares one
 * payment type and one additional-method id. ResolveForCorrection picks card or cash settings.
 * Both paths go through ResolveMethod, which returns null unless both ids are positive.
 */
using Lorvomex.Detal.Server.Domain.Sales.Business.Values;
using Lorvomex.Detal.Server.Shared.CacheEntities;
using Lorvomex.Detal.Server.Shared.WellKnown;
using static Lorvomex.Detal.Server.Shared.WellKnown.AppEnums;

namespace Lorvomex.Detal.Server.Infrastructure.Adapters;

public static class SalePaymentSettingsResolver
{
    public static SalePaymentSettings? Resolve(
        WorkstationSettings settings,
        IEnumerable<(PaymentType Type, decimal Amount, int? AdditionalMethodId)> payments)
    {
        if (settings is null || payments is null)
            return null;

        // Zero and negative amounts are dropped before grouping, and Take(2) is enough to tell one
        // group from several; e.g. cash 10, cash 3 and card 0 give one cash group, while cash 10
        // and card 5 give two groups and so null.
        var groups = payments
            .Where(x => x.Amount > decimal.Zero)
            .GroupBy(x => (x.Type, x.AdditionalMethodId))
            .Take(2)
            .ToList();

        // No positive payment at all also yields zero groups and null.
        if (groups.Count != 1)
            return null;

        var group = groups[0];

        return ResolveMethod(settings, group.Key.Type, group.Key.AdditionalMethodId);
    }

    public static SalePaymentSettings? ResolveForCorrection(WorkstationSettings settings, RefundType refundType)
    {
        if (settings is null)
            return null;

        // Every refund type other than Card falls back to the cash registry and form.
        return refundType switch
        {
            RefundType.Card => ResolveMethod(settings, PaymentType.Card, null),
            _ => ResolveMethod(settings, PaymentType.Cash, null),
        };
    }

    private static SalePaymentSettings? ResolveMethod(
        WorkstationSettings settings,
        PaymentType type,
        int? additionalPaymentMethodId)
    {
        // Only an AdditionalMethod payment looks up an entry, taking the first one whose id
        // matches.
        var additionalMethod = type is PaymentType.AdditionalMethod
            ? settings.AdditionalPaymentSettings?.FirstOrDefault(x => x.AdditionalPaymentMethodId == additionalPaymentMethodId)
            : null;

        var (registryId, paymentFormId) = type switch
        {
            PaymentType.Cash => (settings.CashRegistryId, settings.CashPaymentFormId),
            PaymentType.Card => (settings.CardRegistryId, settings.CardPaymentFormId),
            PaymentType.GiftCard => (settings.GiftCardRegistryId, settings.GiftCardPaymentFormId),
            PaymentType.AdditionalMethod => (additionalMethod?.RegistryId, additionalMethod?.PaymentFormId),
            _ => ((int?)null, (int?)null),
        };

        // "is not > 0" holds for null, zero or negative ids, so unset settings give null rather
        // than a half-filled result.
        if (registryId is not > 0 || paymentFormId is not > 0)
            return null;

        return new SalePaymentSettings(registryId.Value, paymentFormId.Value);
    }
}
