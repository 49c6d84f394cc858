namespace Lorvomex.Detal.Common.Business.Data;

using Server.Shared.WellKnown;

/// <summary>
/// Класс, представляющий характеристики платежа при различном сборе информации о чеке.
/// В свойствах класса указывается: вид платежа и сумма, а также дополнительный способ оплаты и выпуск подарочной карты
/// </summary>
public record CombinedPaymentDto(AppEnums.PaymentType PaymentType, decimal PaymentValue)
{
    /// <summary>
    /// Both optional ids take part in record equality alongside the positional type and value.
    /// </summary>
    public int? AdditionalPaymentMethodId { get; init; }

    public int? GiftCardReleaseId { get; init; }
}
