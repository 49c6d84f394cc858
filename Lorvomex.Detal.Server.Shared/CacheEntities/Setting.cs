namespace Lorvomex.Detal.Server.Shared.CacheEntities;

/// <summary>Ustawienie globalne (pamięć podręczna)</summary>
public class Setting
{
    public int? Id { get; set; }
    public string? Code { get; set; }
    public Guid Guid { get; set; }
    public bool? ValueBool { get; set; }
    public DateTime? ValueDateTime { get; set; }
    public decimal? ValueDecimal { get; set; }
    public int? ValueInt { get; set; }
    public string? ValueString { get; set; }
    public byte[]? ValueBinary { get; set; }
}
