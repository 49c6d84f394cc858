using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Server.Shared.CacheEntities;

/// <summary>Typ dokumentu (pamięć podręczna)</summary>
public class DocumentType
{
    public int Id { get; set; }
    public string Code { get; set; }
    public string Name { get; set; }
    public LorvomexEnums.DocumentCharacter Character { get; set; }
    public int? CorrectionTypeId { get; set; }
    public int? CorrectionSerieId { get; set; }
    public int? RelatedTypeId { get; set; }
    public int? RelatedSerieId { get; set; }
    public int? VatRegistry { get; set; }
    public bool Active { get; set; }
    public bool IsZeroVatRate { get; set; }
    public int JPKDocumentKind { get; set; }
    public int SettlementTerm { get; set; }
    public string JPK_V7Attributes { get; set; }
    public string AccountingPattern { get; set; }
}
