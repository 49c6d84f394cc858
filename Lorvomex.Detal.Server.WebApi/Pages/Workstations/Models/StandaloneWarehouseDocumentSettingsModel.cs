/*
 * Holds the chosen ids for standalone warehouse document settings together with the lists they are
 * picked from. Each object property resolves its id against its own list on first read and caches
 * the match. Each setter stores the object and copies its Id back, so binding either the object or
 * the id keeps both in step.
 */
using Lorvomex.Detal.Server.Application.Features.Common.Responses;
using Lorvomex.Detal.Server.Application.Features.Sales.Responses;

namespace Lorvomex.Detal.Server.WebApi.Pages.Workstations.Models;

public class StandaloneWarehouseDocumentSettingsModel
{
    public int? DocumentTypeId { get; set; }

    public int? DocumentSerieId { get; set; }

    public int? DepartmentId { get; set; }

    public int? KindId { get; set; }

    public int? CatalogId { get; set; }

    public int? MarkerId { get; set; }

    /// <summary>
    /// A failed lookup caches nothing, so a later read retries it: with DocumentTypeId 5 and an
    /// empty list the getter returns null, and once a list holding Id 5 is assigned, the next read
    /// returns that item and caches it.
    /// </summary>
    RetrieveDocumentTypesByCharacterQueryResponse.DocumentType? documentType;
    public RetrieveDocumentTypesByCharacterQueryResponse.DocumentType? DocumentType
    {
        // After an item is cached, changing DocumentTypeId or the list directly does not refresh
        // it; only the setter replaces the cached value.
        get => documentType ??= DocumentTypeDataSource.FirstOrDefault(x => x.Id == DocumentTypeId);
        set
        {
            documentType = value;
            // Assigning null clears both the cached object and the id.
            DocumentTypeId = value?.Id;
        }
    }

    RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie? documentSerie;
    public RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie? DocumentSerie
    {
        get => documentSerie ??= DocumentSerieDataSource.FirstOrDefault(x => x.Id == DocumentSerieId);
        set
        {
            documentSerie = value;
            DocumentSerieId = value?.Id;
        }
    }

    RetrieveAllDepartmentsQueryReponse.Department? department;
    public RetrieveAllDepartmentsQueryReponse.Department? Department
    {
        get => department ??= DepartmentDataSource.FirstOrDefault(x => x.Id == DepartmentId);
        set
        {
            department = value;
            DepartmentId = value?.Id;
        }
    }

    RetrieveAllSaleKindsQueryResponse.Kind? kind;
    public RetrieveAllSaleKindsQueryResponse.Kind? Kind
    {
        get => kind ??= KindDataSource.FirstOrDefault(x => x.Id == KindId);
        set
        {
            kind = value;
            KindId = value?.Id;
        }
    }

    RetrieveAllSaleCatalogsQueryResponse.Catalog? catalog;
    public RetrieveAllSaleCatalogsQueryResponse.Catalog? Catalog
    {
        get => catalog ??= CatalogDataSource.FirstOrDefault(x => x.Id == CatalogId);
        set
        {
            catalog = value;
            CatalogId = value?.Id;
        }
    }

    RetrieveAllSaleMarkersQueryResponse.Marker? marker;
    public RetrieveAllSaleMarkersQueryResponse.Marker? Marker
    {
        get => marker ??= MarkerDataSource.FirstOrDefault(x => x.Id == MarkerId);
        set
        {
            marker = value;
            MarkerId = value?.Id;
        }
    }

    /// <summary>
    /// These start empty, so the getters' lookups return null instead of failing before the lists
    /// are loaded.
    /// </summary>
    public IReadOnlyList<RetrieveDocumentTypesByCharacterQueryResponse.DocumentType> DocumentTypeDataSource { get; set; } = [];
    public IReadOnlyList<RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie> DocumentSerieDataSource { get; set; } = [];
    public IReadOnlyList<RetrieveAllDepartmentsQueryReponse.Department> DepartmentDataSource { get; set; } = [];
    public IReadOnlyList<RetrieveAllSaleKindsQueryResponse.Kind> KindDataSource { get; set; } = [];
    public IReadOnlyList<RetrieveAllSaleCatalogsQueryResponse.Catalog> CatalogDataSource { get; set; } = [];
    public IReadOnlyList<RetrieveAllSaleMarkersQueryResponse.Marker> MarkerDataSource { get; set; } = [];
}
