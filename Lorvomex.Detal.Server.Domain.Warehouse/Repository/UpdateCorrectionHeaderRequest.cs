using Lorvomex.Detal.Server.Shared;
using Lorvomex.Detal.Server.Shared.CacheEntities;
using System;

namespace Lorvomex.Detal.Server.Domain.Warehouse.Repository
{
    /// <summary>
    /// Żądanie aktualizacji nagłówka dokumentu korekty
    /// </summary>
    /// <param name="CorrectionDocumentId">Id dokumentu korekty</param>
    /// <param name="UserId">Id użytkownika</param>
    /// <param name="UserName">Nazwa użytkownika</param>
    /// <param name="DocumentDate">Czas utworzenia</param>
    /// <param name="SourceDocumentId">Id dokumentu źródłowego</param>
    /// <param name="InventoryId">Id magazynu</param>
    /// <param name="Marker">Typ działania</param>
    /// <param name="KindId">Id rodzaju magazynowego dokumentu korekty</param>
    /// <param name="CatalogId">Id katalogu rodzaju</param>
    /// <param name="ContractorId">Id kontrahenta</param>
    /// <param name="ContractorAddressId">Id adresu kontrahenta</param>
    /// <param name="ContractorDepartmentId">Id oddziału kontrahenta</param>
    /// <param name="AccountingPattern">Schemat księgowania</param>
    /// <param name="CorrectionValue">Wartość korekty</param>
    /// <param name="CorrectionDocumentType">Typ dokumentu korekty</param>
    /// <param name="CorrectionDocumentSerie">Seria dokumentu korekty</param>
    /// <param name="DocumentCode">Kod dokumentu</param>
    /// <param name="SerieNumber">Numer serii</param>
    /// <param name="SerieIsDepartment">Czy seria jest oddziałowa</param>
    /// <param name="Period">Okres trwania</param>
    public record UpdateCorrectionHeaderRequest(int CorrectionDocumentId, int UserId, string UserName, DateTime DocumentDate,
    int SourceDocumentId, int InventoryId, short Marker, int KindId, int CatalogId, int? ContractorId, int? ContractorAddressId,
    int? ContractorDepartmentId, string AccountingPattern, decimal CorrectionValue, DocumentType CorrectionDocumentType,
    DocumentSerie CorrectionDocumentSerie, string DocumentCode, int SerieNumber, bool SerieIsDepartment, short Period);
}
