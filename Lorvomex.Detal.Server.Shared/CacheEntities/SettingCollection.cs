using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Server.Shared.CacheEntities;

/// <summary>Ustawienia globalne i dodatkowe formy płatności (pamięć podręczna)</summary>
public class SettingCollection(IReadOnlyList<Setting> settings, IReadOnlyList<AdditionalPaymentMethod> additionalPaymentMethods)
{
    public IReadOnlyList<Setting> Settings { get; } = settings;
    public IReadOnlyList<AdditionalPaymentMethod> AdditionalPaymentMethods { get; } = additionalPaymentMethods;

    public Setting? Get(Guid guid) => Settings.FirstOrDefault(x => x.Guid == guid);

    /// <summary>Rodzaj ceny sprzedaży z ustawienia SALE_PRICE albo <paramref name="defaultValue"/>, gdy nie ustawiono.</summary>
    public LorvomexEnums.SalePriceType GetSalePriceType(LorvomexEnums.SalePriceType defaultValue)
        => Get(WellKnown.Setting.SALE_PRICE)?.ValueInt is int value ? (LorvomexEnums.SalePriceType)value : defaultValue;
}
