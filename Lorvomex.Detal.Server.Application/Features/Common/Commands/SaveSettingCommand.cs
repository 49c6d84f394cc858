/*
 * Carries settings, extra payment methods and gift cards through MediatR in one save request,
 * answered with an IResult. A null list argument becomes an empty list, so handlers can enumerate
 * all three lists without null checks. The one-argument constructor sets IsInit and leaves the
 * other two lists empty.
 */
using MediatR;

using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Application.Features.Common.Commands;

public record SaveSettingCommand(
    List<SaveSettingCommand.Setting> Settings,
    List<SaveSettingCommand.AdditionalPaymentMethod> AdditionalPaymentMethods,
    List<SaveSettingCommand.GiftCard> GiftCards,
    bool IsInit = false)
    : IRequest<IResult>
{
    /// <summary>
    /// Redeclaring the positional property lets its initializer replace a null argument with an
    /// empty list. The two lists below use the same pattern.
    /// </summary>
    public List<Setting> Settings { get; init; } = Settings ?? [];

    public List<AdditionalPaymentMethod> AdditionalPaymentMethods { get; init; } = AdditionalPaymentMethods ?? [];

    public List<GiftCard> GiftCards { get; init; } = GiftCards ?? [];

    /// <summary>Zapis samych ustawień podczas instalacji (formy płatności i karty podarunkowe bez zmian).</summary>
    public SaveSettingCommand(List<Setting> Settings) : this(Settings, null, null, IsInit: true) { }

    /// <summary>
    /// A setting is identified by Code and Guid and has one nullable slot for each value type. Each
    /// Create overload fills only the slots it takes and leaves the rest null.
    /// </summary>
    public record Setting(
        string Code,
        Guid Guid,
        bool? ValueBool,
        DateTime? ValueDateTime,
        decimal? ValueDecimal,
        int? ValueInt,
        string? ValueString,
        byte[]? ValueBinary)
    {
        public static Setting Create(string code, Guid guid, int? valueInt)
            => new(code, guid, null, null, null, valueInt, null, null);

        public static Setting Create(string code, Guid guid, int? valueInt, string? valueString)
            => new(code, guid, null, null, null, valueInt, valueString, null);

        public static Setting Create(string code, Guid guid, bool? valueBool)
            => new(code, guid, valueBool, null, null, null, null, null);

        public static Setting Create(string code, Guid guid, string? valueString)
            => new(code, guid, null, null, null, null, valueString, null);
    }

    public record AdditionalPaymentMethod(
        int? Id,
        string Name,
        bool IsAvailable);

    public record GiftCard(
        int? Id,
        decimal Value,
        int? ProductId);
}
