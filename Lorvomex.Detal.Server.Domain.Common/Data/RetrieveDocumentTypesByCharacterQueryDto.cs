/*
 * Holds one document type row with the same fields as RetrieveDocumentTypeQueryDto plus
 * SettlementTerm, and has no logic.
 */
namespace Lorvomex.Detal.Server.Domain.Common.Data
{
    public class RetrieveDocumentTypesByCharacterQueryDto
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public int Character { get; set; }
        /// <summary>
        /// SettlementTerm is a non-nullable int, so it defaults to zero if never set.
        /// </summary>
        public int SettlementTerm { get; set; }
        public int? CorrectionTypeId { get; set; }
        public int? CorrectionSerieId { get; set; }
        public int? RelatedTypeId { get; set; }
        public int? RelatedSerieId { get; set; }
        /// <summary>
        /// VatRegistry is nullable here, unlike Character and JPKDocumentKind.
        /// </summary>
        public int? VatRegistry { get; set; }
        public bool Active { get; set; }
        public bool IsZeroVatRate { get; set; }
        public int JPKDocumentKind { get; set; }
        public string JPK_V7Attributes { get; set; }
        public string AccountingPattern { get; set; }
    }
}
