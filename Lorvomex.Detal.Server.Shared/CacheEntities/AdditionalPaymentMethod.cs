namespace Lorvomex.Detal.Server.Shared.CacheEntities;

/// <summary>Dodatkowa forma płatności (pamięć podręczna)</summary>
public class AdditionalPaymentMethod
{
    public int? Id { get; set; }
    public string Name { get; set; }
    public bool IsAvailable { get; set; }
}
