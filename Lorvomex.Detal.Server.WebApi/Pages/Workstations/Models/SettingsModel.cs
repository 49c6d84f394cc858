/*
 * Gathers a workstation's settings for the page: the selected warehouse and sale price type, the
 * lists the page chooses from, and nested settings for receipts, invoices, cash, card and
 * additional payments, gift cards and standalone warehouse documents. Warehouse and SalePriceType
 * use the same lazy lookup as the payment settings: each is found by its id on first read, cached,
 * and written back to the id on assignment. The constructor reads the TabIndex attributes once by
 * reflection and records in PropertyTabIndex which tab each marked property belongs to.
 */
using Lorvomex.Detal.Server.Application.Features.Sales.Responses;
using Lorvomex.Detal.Server.Shared.WellKnown;
using System.Reflection;
using TabIndexAttribute = Lorvomex.Detal.Server.WebApi.Attributes.TabIndexAttribute;

namespace Lorvomex.Detal.Server.WebApi.Pages.Workstations.Models;

public class SettingsModel
{
	private Application.Features.Common.Responses.RetrieveAllWarehousesQueryReponse.Warehouse? warehouse;
	private Application.Features.Common.Responses.RetrieveAllSalePriceTypesQueryResponse.SalePriceType? salePriceType;

	/// <summary>
	/// Maps property name to tab number, for example Warehouse and SalePriceType to 0,
	/// ReceiptDocumentSettings to 1 and StandaloneWarehouseDocumentSettings to 6. Properties
	/// without a TabIndex attribute have no entry, so indexing by their names throws
	/// KeyNotFoundException.
	/// </summary>
	public Dictionary<string, int> PropertyTabIndex { get; }

	public string? MachineName { get; set; }

	public bool IsAdditionalPaymentEnable { get; set; }

	public bool IsGiftCardEnable { get; set; }

	public bool IsStandaloneWarehouseDocumentEnable { get; set; }
	public bool IssueWarehouseDocumentEnable { get; set; }

	public int? WarehouseId { get; set; }

	/// <summary>
	/// Typed as the enum, so SalePriceType's Id must be of that enum type for the comparison and
	/// assignment below to compile.
	/// </summary>
	public LorvomexEnums.SalePriceType? SalePriceTypeId { get; set; }

	[TabIndex(0)]
	public Application.Features.Common.Responses.RetrieveAllWarehousesQueryReponse.Warehouse? Warehouse
	{
		// Returns null until WarehouseDataSource holds a warehouse whose Id equals WarehouseId;
		// the first match is cached, and later changes to WarehouseId do not replace it.
		get => warehouse ??= WarehouseDataSource?.FirstOrDefault(x => x.Id == WarehouseId);
		set
		{
			warehouse = value;
			WarehouseId = value?.Id;
		}
	}

	[TabIndex(0)]
	public Application.Features.Common.Responses.RetrieveAllSalePriceTypesQueryResponse.SalePriceType? SalePriceType
	{
		get => salePriceType ??= SalePriceTypeDataSource?.FirstOrDefault(x => x.Id == SalePriceTypeId);
		set
		{
			salePriceType = value;
			SalePriceTypeId = value?.Id;
		}
	}

	public IReadOnlyList<Application.Features.Common.Responses.RetrieveAllWarehousesQueryReponse.Warehouse> WarehouseDataSource { get; set; } = Array.Empty<Application.Features.Common.Responses.RetrieveAllWarehousesQueryReponse.Warehouse>();

	public IReadOnlyList<Application.Features.Common.Responses.RetrieveAllSalePriceTypesQueryResponse.SalePriceType> SalePriceTypeDataSource { get; set; } = Array.Empty<Application.Features.Common.Responses.RetrieveAllSalePriceTypesQueryResponse.SalePriceType>();
	public IReadOnlyList<Application.Features.Common.Responses.RetrieveAllDepartmentsQueryReponse.Department> DepartmentDataSource { get; set; } = Array.Empty<Application.Features.Common.Responses.RetrieveAllDepartmentsQueryReponse.Department>();

	public IReadOnlyList<Application.Features.Common.Responses.RetrieveAllPaymentRegistriesQueryReponse.PaymentRegistry> RegistryDataSource { get; set; } = Array.Empty<Application.Features.Common.Responses.RetrieveAllPaymentRegistriesQueryReponse.PaymentRegistry>();

	public IReadOnlyList<Application.Features.Common.Responses.RetrieveDocumentTypesByCharacterQueryResponse.DocumentType> ReceipintDocumentTypeDataSource { get; set; } = Array.Empty<Application.Features.Common.Responses.RetrieveDocumentTypesByCharacterQueryResponse.DocumentType>();
	public IReadOnlyList<Application.Features.Common.Responses.RetrieveDocumentTypesByCharacterQueryResponse.DocumentType> WarehouseDocumentTypeDataSource { get; set; } = Array.Empty<Application.Features.Common.Responses.RetrieveDocumentTypesByCharacterQueryResponse.DocumentType>();
	public IReadOnlyList<Application.Features.Common.Responses.RetrieveDocumentTypesByCharacterQueryResponse.DocumentType> InvoiceDocumentTypeDataSource { get; set; } = Array.Empty<Application.Features.Common.Responses.RetrieveDocumentTypesByCharacterQueryResponse.DocumentType>();

	public IReadOnlyList<RetrieveAllSaleCatalogsQueryResponse.Catalog> SaleCatalogDataSource { get; set; } = Array.Empty<RetrieveAllSaleCatalogsQueryResponse.Catalog>();

	public IReadOnlyList<RetrieveAllSaleKindsQueryResponse.Kind> SaleKindDataSource { get; set; } = Array.Empty<RetrieveAllSaleKindsQueryResponse.Kind>();

	public IReadOnlyList<RetrieveAllSaleMarkersQueryResponse.Marker> SaleMarkerDataSource { get; set; } = Array.Empty<RetrieveAllSaleMarkersQueryResponse.Marker>();

	[TabIndex(1)]
	public DocumentSettingsModel ReceiptDocumentSettings { get; set; } = new();

	[TabIndex(2)]
	public DocumentSettingsModel InvoiceDocumentSettings { get; set; } = new();

	/// <summary>
	/// Cash and card both sit on tab 3. Each new SettingsModel gives them separate instances that
	/// differ only in PaymentName.
	/// </summary>
	[TabIndex(3)]
	public PaymentSettingsModel CashPaymentSettings { get; set; } = new()
	{
		PaymentName = "Gotówka"
	};

	[TabIndex(3)]
	public PaymentSettingsModel CardPaymentSettings { get; set; } = new()
	{
		PaymentName = "Karta"
	};

	/// <summary>
	/// Starts empty; each added entry is a full PaymentSettingsModel with its own ids and data
	/// sources.
	/// </summary>
	[TabIndex(4)]
	public List<PaymentSettingsModel> AdditionalPaymentSettings { get; set; } = [];

	[TabIndex(5)]
	public GiftCardSettingsModel GiftCardSettings { get; set; } = new();

	[TabIndex(6)]
	public StandaloneWarehouseDocumentSettingsModel StandaloneWarehouseDocumentSettings { get; set; } = new();

	public SettingsModel()
	{
		// Built from typeof(SettingsModel) rather than the runtime type, so properties added by a
		// subclass are never included. ToDictionary keys by property name, which is unique among
		// this type's public properties.
		PropertyTabIndex = typeof(SettingsModel)
		.GetProperties()
		.Select(x => new { x.Name, Index = x.GetCustomAttribute<TabIndexAttribute>()?.TabIndex })
		.Where(x => x.Index is not null)
		.ToDictionary(x => x.Name, y => y.Index!.Value);
	}
}
