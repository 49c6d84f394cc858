/*
 * Holds a workstation's gift card settings as pairs of a selected object and its nullable Id, one
 * pair each for the department, payment registry, payment form, and payment and warehouse document
 * types and series. Each object getter returns its cached object, or else finds the first item in
 * the matching data source list whose Id equals the stored Id and caches it. Each object setter
 * stores the object and copies its Id, so a selection made through an object property also updates
 * the matching Id. The data source lists must be filled before a stored Id can resolve to an
 * object.
 */
using Lorvomex.Detal.Server.Application.Features.Common.Responses;

namespace Lorvomex.Detal.Server.WebApi.Pages.Workstations.Models
{
    public class GiftCardSettingsModel
    {
        /// <summary>
        /// These fields cache the resolved objects. Once one holds an object, its getter returns it
        /// without checking the Id or the data source again.
        /// </summary>
        private RetrieveAllDepartmentsQueryReponse.Department? department;
        private RetrieveAllPaymentRegistriesQueryReponse.PaymentRegistry? registry;
        private RetrieveDocumentTypesByCharacterQueryResponse.DocumentType? paymentDocumentType;
        private RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie? paymentDocumentSerie;
        private RetrieveDocumentTypesByCharacterQueryResponse.DocumentType? warehouseDocumentType;
        private RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie? warehouseDocumentSerie;
        private RetrieveAllPaymentFormsByPaymentRegistryQueryReponse.PaymentForm? paymentForm;

        /// <summary>
        /// Setting an Id directly leaves any cached object in place. The matching object property
        /// keeps returning that object until its setter is called.
        /// </summary>
        public int? RegistryId { get; set; }
        public int? PaymentFormId { get; set; }
        public int? PaymentDocumentTypeId { get; set; }
        public int? PaymentDocumentSerieId { get; set; }

        public int? DepartmentId { get; set; }
        public int? WarehouseDocumentTypeId { get; set; }
        public int? WarehouseDocumentSerieId { get; set; }


        public RetrieveAllDepartmentsQueryReponse.Department? Department
        {
            // For example, with DepartmentId 5 and a source holding departments 3 and 5, the first
            // read returns department 5 and caches it. If the lookup finds nothing, because the
            // source is empty or the Id is null or unmatched, the getter returns null, caches
            // nothing and searches again on the next read.
            get => department ?? (department = DepartmentDataSource?.FirstOrDefault(x => x.Id == DepartmentId));
            set
            {
                department = value;
                // Setting null also clears the Id, so the object and its Id stay in step.
                DepartmentId = value?.Id;
            }
        }


        public RetrieveAllPaymentRegistriesQueryReponse.PaymentRegistry? Registry
        {
            get => registry ?? (registry = RegistryDataSource?.FirstOrDefault(x => x.Id == RegistryId));
            set
            {
                registry = value;
                RegistryId = value?.Id;
            }
        }

        public RetrieveAllPaymentFormsByPaymentRegistryQueryReponse.PaymentForm? PaymentForm
        {
            // If several items share the Id, the first one in the list is used, as in every other
            // lookup here.
            get => paymentForm ?? (paymentForm = PaymentFormDataSource.FirstOrDefault(x => x.Id == PaymentFormId));
            set
            {
                paymentForm = value;
                PaymentFormId = value?.Id;
            }
        }

        public RetrieveDocumentTypesByCharacterQueryResponse.DocumentType? PaymentDocumentType
        {
            get => paymentDocumentType ?? (paymentDocumentType = PaymentDocumentTypeDataSource?.FirstOrDefault(x => x.Id == PaymentDocumentTypeId));
            set
            {
                paymentDocumentType = value;
                PaymentDocumentTypeId = value?.Id;
            }
        }

        public RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie? PaymentDocumentSerie
        {
            get => paymentDocumentSerie ?? (paymentDocumentSerie = PaymentDocumentSerieDataSource?.FirstOrDefault(x => x.Id == PaymentDocumentSerieId));
            set
            {
                paymentDocumentSerie = value;
                PaymentDocumentSerieId = value?.Id;
            }
        }


        public RetrieveDocumentTypesByCharacterQueryResponse.DocumentType? WarehouseDocumentType
        {
            get => warehouseDocumentType ?? (warehouseDocumentType = WarehouseDocumentTypeDataSource?.FirstOrDefault(x => x.Id == WarehouseDocumentTypeId));
            set
            {
                warehouseDocumentType = value;
                WarehouseDocumentTypeId = value?.Id;
            }
        }

        public RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie? WarehouseDocumentSerie
        {
            get => warehouseDocumentSerie ?? (warehouseDocumentSerie = WarehouseDocumentSerieDataSource?.FirstOrDefault(x => x.Id == WarehouseDocumentSerieId));
            set
            {
                warehouseDocumentSerie = value;
                WarehouseDocumentSerieId = value?.Id;
            }
        }

        /// <summary>
        /// The lists start empty rather than null, so lookups return null until a caller assigns
        /// the loaded items. Replacing a list does not reset a selection already cached from the
        /// old one.
        /// </summary>
        public IReadOnlyList<RetrieveAllDepartmentsQueryReponse.Department> DepartmentDataSource { get; set; } = Array.Empty<RetrieveAllDepartmentsQueryReponse.Department>();
        public IReadOnlyList<RetrieveAllPaymentRegistriesQueryReponse.PaymentRegistry> RegistryDataSource { get; set; } = Array.Empty<RetrieveAllPaymentRegistriesQueryReponse.PaymentRegistry>();
        public IReadOnlyList<RetrieveDocumentTypesByCharacterQueryResponse.DocumentType> PaymentDocumentTypeDataSource { get; set; } = Array.Empty<RetrieveDocumentTypesByCharacterQueryResponse.DocumentType>();
        public IReadOnlyList<RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie> PaymentDocumentSerieDataSource { get; set; } = Array.Empty<RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie>();
        public IReadOnlyList<RetrieveDocumentTypesByCharacterQueryResponse.DocumentType> WarehouseDocumentTypeDataSource { get; set; } = Array.Empty<RetrieveDocumentTypesByCharacterQueryResponse.DocumentType>();
        public IReadOnlyList<RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie> WarehouseDocumentSerieDataSource { get; set; } = Array.Empty<RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie>();
        public IReadOnlyList<RetrieveAllPaymentFormsByPaymentRegistryQueryReponse.PaymentForm> PaymentFormDataSource { get; set; } = Array.Empty<RetrieveAllPaymentFormsByPaymentRegistryQueryReponse.PaymentForm>();
    }
}
