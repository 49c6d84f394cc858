using Lorvomex.Detal.Server.Shared;

namespace Lorvomex.Detal.Server.Domain.Warehouse.Repository
{
    /// <summary>
    /// Żądanie ustawienia flagi korekty
    /// </summary>
    /// <param name="SourceDocumentId">Id dokumentu źródłowego</param>
    /// <param name="CorrectionDocumentId">Id dokumentu korekty</param>
    /// <param name="SetValue">Wartość zmiany</param>
    public record SetCorrectionFlagRequest(int SourceDocumentId, int CorrectionDocumentId, short SetValue);
}
