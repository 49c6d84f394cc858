namespace Lorvomex.Detal.Server.Shared.CacheEntities;

/// <summary>Stawka VAT (pamięć podręczna)</summary>
public class VatRate
{
    public int Id { get; set; }
    public string Code { get; set; }
    public string Name { get; set; }
    public decimal Value { get; set; }
}
