using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Server.Shared.CacheEntities;

/// <summary>Seria dokumentu (pamięć podręczna)</summary>
public class DocumentSerie
{
    public int Id { get; set; }
    public string Code { get; set; }
    public bool IsDepartment { get; set; }
    public LorvomexEnums.DocumentSerieNumeration Numeration { get; set; }
    public string Template { get; set; }
}
