/*
 * Holds one set of document settings for a workstation as eight parallel selections: department,
 * payment registry, payment form, document type, document series, catalog, kind and marker. Each
 * selection is kept twice, as a nullable id and as a cached response object, and the two are kept
 * in step through the object properties. Reading an object property looks it up by id in its data
 * source and caches the match. Writing it stores the object and copies its Id back into the id
 * property. Data sources and ids should be assigned before the first read, because a cached object
 * is not looked up again afterwards.
 */
using Lorvomex.Detal.Server.Application.Features.Common.Responses;
using Lorvomex.Detal.Server.Application.Features.Sales.Responses;

namespace Lorvomex.Detal.Server.WebApi.Pages.Workstations.Models
{
    public class DocumentSettingsModel
    {
        /// <summary>
        /// Backing caches for the object properties; null means either not resolved yet or no match
        /// found, and the getters treat both the same.
        /// </summary>
        private RetrieveAllDepartmentsQueryReponse.Department? department;

        private RetrieveAllPaymentRegistriesQueryReponse.PaymentRegistry? paymentRegistry;

        private RetrieveAllPaymentFormsByPaymentRegistryQueryReponse.PaymentForm? paymentForm;

        private RetrieveDocumentTypesByCharacterQueryResponse.DocumentType? documentType;

        private RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie? documentSerie;

        private RetrieveAllSaleCatalogsQueryResponse.Catalog? catalog;

        private RetrieveAllSaleKindsQueryResponse.Kind? kind;

        private RetrieveAllSaleMarkersQueryResponse.Marker? marker;

        /// <summary>
        /// Plain id properties that can be set on their own; assigning one does not clear an object
        /// already cached for it.
        /// </summary>
        public int? DepartmentId { get; set; }

        public int? PaymentRegistryId { get; set; }

        public int? PaymentFormId { get; set; }

        public int? DocumentTypeId { get; set; }

        public int? DocumentSerieId { get; set; }

        public int? CatalogId { get; set; }

        public int? KindId { get; set; }

        public int? MarkerId { get; set; }

        public RetrieveAllDepartmentsQueryReponse.Department? Department
        {
            // The lookup runs only while the cache is null. For example, with DepartmentId 5 and a
            // source holding ids 3 and 5, the first read caches the item with id 5 and later reads
            // return it without searching. If nothing matches, null is returned and the search
            // runs again on the next read.
            get => department ??= DepartmentDataSource?.FirstOrDefault(x => x.Id == DepartmentId);
            set
            {
                department = value;
                // Assigning null clears both the cached object and DepartmentId, so the pair never
                // disagrees after a set.
                DepartmentId = value?.Id;
            }
        }

        public RetrieveAllPaymentRegistriesQueryReponse.PaymentRegistry? PaymentRegistry
        {
            get => paymentRegistry ??= PaymentRegistryDataSource?.FirstOrDefault(x => x.Id == PaymentRegistryId);
            set
            {
                paymentRegistry = value;
                PaymentRegistryId = value?.Id;
            }
        }

        public RetrieveAllPaymentFormsByPaymentRegistryQueryReponse.PaymentForm? PaymentForm
        {
            get => paymentForm ??= PaymentFormDataSource?.FirstOrDefault(x => x.Id == PaymentFormId);
            set
            {
                paymentForm = value;
                PaymentFormId = value?.Id;
            }
        }

        public RetrieveDocumentTypesByCharacterQueryResponse.DocumentType? DocumentType
        {
            get => documentType ??= DocumentTypeDataSource?.FirstOrDefault(x => x.Id == DocumentTypeId);
            set
            {
                documentType = value;
                DocumentTypeId = value?.Id;
            }
        }

        public RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie? DocumentSerie
        {
            get => documentSerie ??= DocumentSerieDataSource?.FirstOrDefault(x => x.Id == DocumentSerieId);
            set
            {
                documentSerie = value;
                DocumentSerieId = value?.Id;
            }
        }

        public RetrieveAllSaleCatalogsQueryResponse.Catalog? Catalog
        {
            get => catalog ??= SaleCatalogDataSource?.FirstOrDefault(x => x.Id == CatalogId);
            set
            {
                catalog = value;
                CatalogId = value?.Id;
            }
        }

        public RetrieveAllSaleKindsQueryResponse.Kind? Kind
        {
            get => kind ??= SaleKindDataSource?.FirstOrDefault(x => x.Id == KindId);
            set
            {
                kind = value;
                KindId = value?.Id;
            }
        }

        public RetrieveAllSaleMarkersQueryResponse.Marker? Marker
        {
            get => marker ??= SaleMarkerDataSource?.FirstOrDefault(x => x.Id == MarkerId);
            set
            {
                marker = value;
                MarkerId = value?.Id;
            }
        }

        /// <summary>
        /// Every source starts as an empty list, so a lookup before the lists are filled returns
        /// null and does not throw.
        /// </summary>
        public IReadOnlyList<RetrieveAllDepartmentsQueryReponse.Department> DepartmentDataSource { get; set; } = [];

        public IReadOnlyList<RetrieveAllPaymentRegistriesQueryReponse.PaymentRegistry> PaymentRegistryDataSource { get; set; } = [];

        public IReadOnlyList<RetrieveAllPaymentFormsByPaymentRegistryQueryReponse.PaymentForm> PaymentFormDataSource { get; set; } = [];

        public IReadOnlyList<RetrieveDocumentTypesByCharacterQueryResponse.DocumentType> DocumentTypeDataSource { get; set; } = [];

        public IReadOnlyList<RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie> DocumentSerieDataSource { get; set; } = [];

        public IReadOnlyList<RetrieveAllSaleCatalogsQueryResponse.Catalog> SaleCatalogDataSource { get; set; } = [];

        public IReadOnlyList<RetrieveAllSaleKindsQueryResponse.Kind> SaleKindDataSource { get; set; } = [];

        /// <summary>
        /// Marker lookups search this list, so replacing it does not change a Marker that has
        /// already been cached.
        /// </summary>
        public IReadOnlyList<RetrieveAllSaleMarkersQueryResponse.Marker> SaleMarkerDataSource { get; set; } = [];
    }
}
