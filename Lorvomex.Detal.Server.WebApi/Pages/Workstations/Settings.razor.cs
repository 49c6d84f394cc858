/*
 * Edits the settings of one workstation, picked by the integer route id, through a MudBlazor form
 * whose render tree is built by hand in code. On first load it sends mediator queries concurrently
 * to fill the dropdown data sources, the machine name and the saved settings into one shared
 * SettingsModel. That model drives the tab panels and receives every edit, and Submit turns it
 * into a single save command. Validation runs at two levels: the MudForm validator checks the
 * fields currently on screen, and the full FluentValidation pass on submit flags whole tabs. The
 * flags sit in seven-slot arrays keyed by a fixed model tab index, so rendered tab positions,
 * which shift when optional tabs are hidden, are mapped onto that index first.
 */
using System.Linq.Expressions;
using FluentValidation.Results;
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Lorvomex.Detal.Server.Application.Features.Common.Queries;
using Lorvomex.Detal.Server.Application.Features.Common.Responses;
using Lorvomex.Detal.Server.Application.Features.Sales.Queries;
using Lorvomex.Detal.Server.Application.Features.Sales.Responses;
using Lorvomex.Detal.Server.Application.Features.Workstations.Commands;
using Lorvomex.Detal.Server.Application.Features.Workstations.Queries;
using Lorvomex.Detal.Server.Auth.Attributes;
using Lorvomex.Detal.Server.Shared.Extensions;
using Lorvomex.Detal.Server.Shared.WellKnown;
using Lorvomex.Detal.Server.WebApi.BlazorServices;
using Lorvomex.Detal.Server.WebApi.Pages.Shared;
using Lorvomex.Detal.Server.WebApi.Pages.Workstations.Models;
using Lorvomex.Detal.Server.WebApi.Pages.Workstations.Validators;
using Lorvomex.Detal.Server.WebApi.Utilty;

namespace Lorvomex.Detal.Server.WebApi.Pages.Workstations;

/// <summary>
/// Only integer route segments match the id constraint, and access is tied to the WorkstationsEdit
/// permission.
/// </summary>
[CookieAuthorize(Permission.WorkstationsEdit)]
[Layout(typeof(MainLayout))]
[Route("/Workstations/Settings/{WorkstationId:int}")]
public class Settings : ComponentBase
{
	#region Constants
	/// <summary>
	/// The same text serves as the snackbar warning on a failed submit and as the tooltip on each
	/// flagged tab.
	/// </summary>
	protected const string USER_ATTENTION_NEEDED = "Ustawienia wymagają uwagi użytkownika";
	#endregion Constants

	#region Members
	/// <summary>
	/// The one instance that the loaders fill, the tabs bind to, the validator checks and
	/// SaveSettings reads; the reference never changes, and each loader writes only its own
	/// properties.
	/// </summary>
	protected SettingsModel Model { get; } = new();
	protected SettingsModelValidator ModelValidator { get; } = new();

	#endregion Members


	#region Properties

	/// <summary>
	/// Both arrays use the model tab index: 0 common, 1 receipt, 2 invoice, 3 payments, 4
	/// additional payments, 5 gift card, 6 standalone warehouse document. isValidationRendered
	/// records whether the form has been revalidated since that tab was last activated.
	/// </summary>
	private readonly bool[] isInvalid = new bool[7];
	private readonly bool[] isValidationRendered = new bool[7];
	/// <summary>
	/// Holds the model tab index, not the position MudTabs reports; OnActivePanelIndexChanged
	/// converts one to the other.
	/// </summary>
	private int selectedTabIndex = 0;

	[Inject]
	protected IMediator Mediator { get; private set; }
	[Inject]
	protected ISnackbar Snackbar { get; private set; }
	[Inject]
	private DefaultDialogService DefaultDialogService { get; set; }

	#endregion Properties

	#region Paramteres

	[Parameter]
	public int WorkstationId { get; set; }
	/// <summary>
	/// Filled by the reference capture in BuildRenderTree, so it is null until the first render;
	/// Submit and OnAfterRenderAsync use it only after that.
	/// </summary>
	private MudForm mudForm;

	#endregion

	#region LifeCycle
	/// <summary>
	/// Loading runs concurrently, and a failed query leaves an empty data source rather than an
	/// exception. LoadSettings also sets the flags that decide which optional tabs appear, so the
	/// re-render requested afterwards can add tabs.
	/// </summary>
	protected override async Task OnInitializedAsync()
	{
		await Task.WhenAll
			(
				LoadWarehouseDataSource(),
				LoadSalePriceTypesDataSource(),
				LoadDepartmentDataSource(),
				LoadRegistryDataSource(),
				LoadSaleCatalogDataSource(),
				LoadSaleKindDataSource(),
				LoadSaleMarkerDataSource(),
				LoadReceiptDocumentTypeDataSource(),
				LoadInvoiceDocumentTypeDataSource(),
				LoadWarehouseDocumentTypeDataSource(),
				LoadMachineName(),
				LoadSettings()
			);

		StateHasChanged();
	}

	protected override async Task OnAfterRenderAsync(bool firstRender)
	{
		// No tab can be flagged before any submit or validity change, because isInvalid starts all
		// false, so the first render has nothing to revalidate.
		if (firstRender)
		{
			return;
		}

		// Revalidates once when the active tab is flagged but its freshly rendered fields have not
		// been checked yet, so their error messages appear. Validate can trigger further renders,
		// and marking the tab stops this from running again on each of them.
		if (ShouldValidateForm())
		{
			await mudForm.Validate();
			MarkTabAsRendered();
		}
	}
	#endregion

	#region EventsHandlers
	/// <summary>
	/// mudForm.Validate shows field errors only for the inputs now rendered. The FluentValidation
	/// pass that follows checks the whole model, including fields on tabs that are not shown, and
	/// it alone decides whether saving goes ahead.
	/// </summary>
	private async Task Submit()
	{
		await mudForm.Validate();
		var validationResult = await ModelValidator.ValidateAsync(Model);

		if (!validationResult.IsValid)
		{
			// Any failure leaves earlier flags in place and only adds new ones, then returns
			// without saving.
			MarkTabsAsFailed(validationResult.Errors);
			Snackbar.Add(USER_ATTENTION_NEEDED, Severity.Warning);
			return;
		}

		// Clears every tab flag before saving; the isValidationRendered flags are left as they
		// are.
		ResetTabsAsFailed();

		// Mediator errors reach the user only through the boolean result and the snackbar choice
		// below.
		var saveResult = await SaveSettings();

		if (saveResult)
		{
			Snackbar.Add("Pomyślnie zapisano ustawienia", Severity.Success);
		}
		else
		{
			Snackbar.Add("Wystąpił błąd podczas zapisu ustawień", Severity.Error);
		}
	}

	/// <summary>
	/// Each Load method sends one query and, on failure, stores an empty array, so the render loops
	/// over these sources never meet null.
	/// </summary>
	private async Task LoadWarehouseDataSource()
	{
		var result = await Mediator.Send(new RetrieveAllWarehousesQuery());
		Model.WarehouseDataSource = result.IsSuccess ? result.Data.Warehouses : Array.Empty<RetrieveAllWarehousesQueryReponse.Warehouse>();
	}

	private async Task LoadSalePriceTypesDataSource()
	{
		var result = await Mediator.Send(new RetrieveAllSalePriceTypesQuery());
		Model.SalePriceTypeDataSource = result.IsSuccess ? result.Data.SalePriceTypes : Array.Empty<RetrieveAllSalePriceTypesQueryResponse.SalePriceType>();
	}

	private async Task LoadDepartmentDataSource()
	{
		var result = await Mediator.Send(new RetrieveAllDepartmentsQuery());
		Model.DepartmentDataSource = result.IsSuccess ? result.Data.Departments : Array.Empty<RetrieveAllDepartmentsQueryReponse.Department>();
	}

	private async Task LoadRegistryDataSource()
	{
		var result = await Mediator.Send(new RetrieveAllPaymentRegistriesQuery());
		Model.RegistryDataSource = result.IsSuccess ? result.Data.PaymentRegistries : Array.Empty<RetrieveAllPaymentRegistriesQueryReponse.PaymentRegistry>();
	}

	private async Task LoadSaleCatalogDataSource()
	{
		var result = await Mediator.Send(new RetrieveAllSaleCatalogsQuery());
		Model.SaleCatalogDataSource = result.IsSuccess ? result.Data.Catalogs : Array.Empty<RetrieveAllSaleCatalogsQueryResponse.Catalog>();
	}

	private async Task LoadSaleKindDataSource()
	{
		var result = await Mediator.Send(new RetrieveAllSaleKindsQuery());
		Model.SaleKindDataSource = result.IsSuccess ? result.Data.Kinds : Array.Empty<RetrieveAllSaleKindsQueryResponse.Kind>();
	}

	private async Task LoadSaleMarkerDataSource()
	{
		var result = await Mediator.Send(new RetrieveAllSaleMarkersQuery());
		Model.SaleMarkerDataSource = result.IsSuccess ? result.Data.Markers : Array.Empty<RetrieveAllSaleMarkersQueryResponse.Marker>();
	}

	private async Task LoadReceiptDocumentTypeDataSource()
	{
		// The three document type sources differ only in the document character passed to the same
		// query: Paragon here, WZ and Faktura below.
		var result = await Mediator.Send(new RetrieveDocumentTypesByCharacterQuery(LorvomexEnums.DocumentCharacter.Paragon));
		Model.ReceipintDocumentTypeDataSource = result.IsSuccess ? result.Data.DocumentTypes : Array.Empty<RetrieveDocumentTypesByCharacterQueryResponse.DocumentType>();
	}

	private async Task LoadWarehouseDocumentTypeDataSource()
	{
		var result = await Mediator.Send(new RetrieveDocumentTypesByCharacterQuery(LorvomexEnums.DocumentCharacter.WZ));
		Model.WarehouseDocumentTypeDataSource = result.IsSuccess ? result.Data.DocumentTypes : Array.Empty<RetrieveDocumentTypesByCharacterQueryResponse.DocumentType>();
	}

	private async Task LoadInvoiceDocumentTypeDataSource()
	{
		var result = await Mediator.Send(new RetrieveDocumentTypesByCharacterQuery(LorvomexEnums.DocumentCharacter.Faktura));
		Model.InvoiceDocumentTypeDataSource = result.IsSuccess ? result.Data.DocumentTypes : Array.Empty<RetrieveDocumentTypesByCharacterQueryResponse.DocumentType>();
	}

	/// <summary>
	/// When the query fails, MachineName keeps its initial value and the header shows only its
	/// fixed label.
	/// </summary>
	private async Task LoadMachineName()
	{
		var result = await Mediator.Send(new RetrieveWorkstationByIdQuery(WorkstationId));
		if (result.IsSuccess)
		{
			Model.MachineName = result.Data.MachineName;
		}
	}

	/// <summary>
	/// Fills the editable fields from the saved settings and then builds the list of additional
	/// payment entries. When the first query fails, everything keeps its initial values, and the
	/// server-wide settings query below is never sent.
	/// </summary>
	private async Task LoadSettings()
	{
		var responseWorkstationSettings = await Mediator.Send(new RetrieveWorkstationSettingsByIdQuery(WorkstationId));

		if (!responseWorkstationSettings.IsSuccess)
		{
			return;
		}

		//Magazyn
		Model.WarehouseId = responseWorkstationSettings.Data.WarehouseId;
		Model.SalePriceTypeId = responseWorkstationSettings.Data.SalePriceTypeId;

		//Paragon
		Model.ReceiptDocumentSettings.DepartmentId = responseWorkstationSettings.Data.ReceiptDocumentSettings.DepartmentId;
		Model.ReceiptDocumentSettings.PaymentRegistryId = responseWorkstationSettings.Data.ReceiptDocumentSettings.PaymentRegistryId;
		Model.ReceiptDocumentSettings.PaymentFormId = responseWorkstationSettings.Data.ReceiptDocumentSettings.PaymentFormId;
		Model.ReceiptDocumentSettings.DocumentTypeId = responseWorkstationSettings.Data.ReceiptDocumentSettings.DocumentTypeId;
		Model.ReceiptDocumentSettings.DocumentSerieId = responseWorkstationSettings.Data.ReceiptDocumentSettings.DocumentSerieId;
		Model.ReceiptDocumentSettings.CatalogId = responseWorkstationSettings.Data.ReceiptDocumentSettings.CatalogId;
		Model.ReceiptDocumentSettings.MarkerId = responseWorkstationSettings.Data.ReceiptDocumentSettings.MarkerId;
		Model.ReceiptDocumentSettings.KindId = responseWorkstationSettings.Data.ReceiptDocumentSettings.KindId;

		//Faktury
		Model.InvoiceDocumentSettings.DepartmentId = responseWorkstationSettings.Data.InvoiceDocumentSettings.DepartmentId;
		Model.InvoiceDocumentSettings.PaymentRegistryId = responseWorkstationSettings.Data.InvoiceDocumentSettings.PaymentRegistryId;
		Model.InvoiceDocumentSettings.PaymentFormId = responseWorkstationSettings.Data.InvoiceDocumentSettings.PaymentFormId;
		Model.InvoiceDocumentSettings.DocumentTypeId = responseWorkstationSettings.Data.InvoiceDocumentSettings.DocumentTypeId;
		Model.InvoiceDocumentSettings.DocumentSerieId = responseWorkstationSettings.Data.InvoiceDocumentSettings.DocumentSerieId;
		Model.InvoiceDocumentSettings.CatalogId = responseWorkstationSettings.Data.InvoiceDocumentSettings.CatalogId;
		Model.InvoiceDocumentSettings.MarkerId = responseWorkstationSettings.Data.InvoiceDocumentSettings.MarkerId;
		Model.InvoiceDocumentSettings.KindId = responseWorkstationSettings.Data.InvoiceDocumentSettings.KindId;

		//Platnosc Karta
		Model.CardPaymentSettings.RegistryId = responseWorkstationSettings.Data.CardPaymentSettings.RegistryId;
		Model.CardPaymentSettings.PaymentFormId = responseWorkstationSettings.Data.CardPaymentSettings.PaymentFormId;
		Model.CardPaymentSettings.PaymentDocumentTypeId = responseWorkstationSettings.Data.CardPaymentSettings.PaymentDocumentTypeId;
		Model.CardPaymentSettings.PaymentDocumentSerieId = responseWorkstationSettings.Data.CardPaymentSettings.PaymentDocumentSerieId;
		Model.CardPaymentSettings.WithdrawalDocumentTypeId = responseWorkstationSettings.Data.CardPaymentSettings.WithdrawalDocumentTypeId;
		Model.CardPaymentSettings.WithdrawalDocumentSerieId = responseWorkstationSettings.Data.CardPaymentSettings.WithdrawalDocumentSerieId;


		//Platnosc Gotowka
		Model.CashPaymentSettings.RegistryId = responseWorkstationSettings.Data.CashPaymentSettings.RegistryId;
		Model.CashPaymentSettings.PaymentFormId = responseWorkstationSettings.Data.CashPaymentSettings.PaymentFormId;
		Model.CashPaymentSettings.PaymentDocumentTypeId = responseWorkstationSettings.Data.CashPaymentSettings.PaymentDocumentTypeId;
		Model.CashPaymentSettings.PaymentDocumentSerieId = responseWorkstationSettings.Data.CashPaymentSettings.PaymentDocumentSerieId;
		Model.CashPaymentSettings.WithdrawalDocumentTypeId = responseWorkstationSettings.Data.CashPaymentSettings.WithdrawalDocumentTypeId;
		Model.CashPaymentSettings.WithdrawalDocumentSerieId = responseWorkstationSettings.Data.CashPaymentSettings.WithdrawalDocumentSerieId;


		//Gift Cards
		Model.GiftCardSettings.RegistryId = responseWorkstationSettings.Data.GiftCardsSettings.RegistryId;
		Model.GiftCardSettings.PaymentFormId = responseWorkstationSettings.Data.GiftCardsSettings.PaymentFormId;
		Model.GiftCardSettings.PaymentDocumentTypeId = responseWorkstationSettings.Data.GiftCardsSettings.PaymentDocumentTypeId;
		Model.GiftCardSettings.PaymentDocumentSerieId = responseWorkstationSettings.Data.GiftCardsSettings.PaymentDocumentSerieId;
		Model.GiftCardSettings.WarehouseDocumentTypeId = responseWorkstationSettings.Data.GiftCardsSettings.WarehouseDocumentTypeId;
		Model.GiftCardSettings.WarehouseDocumentSerieId = responseWorkstationSettings.Data.GiftCardsSettings.WarehouseDocumentSerieId;
		Model.GiftCardSettings.DepartmentId = responseWorkstationSettings.Data.GiftCardsSettings.DepartmentId;

		//Issue Warehouse document
		Model.IssueWarehouseDocumentEnable = responseWorkstationSettings.Data.IssueWarehouseDocumentEnable;

		//Standalone warehouse document settings
		var warehouseDocumentSettings = responseWorkstationSettings.Data.StandaloneWarehouseDocumentSettings;

		Model.StandaloneWarehouseDocumentSettings.DocumentTypeId = warehouseDocumentSettings?.DocumentTypeId;
		Model.StandaloneWarehouseDocumentSettings.DocumentSerieId = warehouseDocumentSettings?.DocumentSerieId;
		Model.StandaloneWarehouseDocumentSettings.DepartmentId = warehouseDocumentSettings?.DepartmentId;
		Model.StandaloneWarehouseDocumentSettings.KindId = warehouseDocumentSettings?.KindId;
		Model.StandaloneWarehouseDocumentSettings.CatalogId = warehouseDocumentSettings?.CatalogId;
		Model.StandaloneWarehouseDocumentSettings.MarkerId = warehouseDocumentSettings?.MarkerId;

		//Additonal settings
		{
			// Sent after the workstation settings and not in the parallel batch, because the list
			// below merges the two responses.
			var serverSettingsresult = await Mediator.Send(new RetrieveAllSettingsQuery());

			// FindBoolValue returns a nullable result; a missing setting or a failed query both
			// turn the feature off.
			Model.IsAdditionalPaymentEnable = serverSettingsresult.IsSuccess ? SettingsFinder.FindBoolValue(serverSettingsresult.Data.Settings, Setting.ADDITIONAL_PAYMENT_METHOD_ENABLE) ?? false : false;
			Model.IsGiftCardEnable = serverSettingsresult.IsSuccess ? SettingsFinder.FindBoolValue(serverSettingsresult.Data.Settings, Setting.GIFT_CARD_ENABLE) ?? false : false;
			Model.IsStandaloneWarehouseDocumentEnable = serverSettingsresult.IsSuccess ? SettingsFinder.FindBoolValue(serverSettingsresult.Data.Settings, Setting.ALLOW_ISSUING_WAREHOUSE_DOCUMENT_WITHOUT_SALE_DOCUMENT) ?? false : false;

			// Additional payment methods are defined server-wide, and only those marked available
			// get an entry in the model.
			var serverAdditionalPaymentMethods = serverSettingsresult.IsSuccess ? serverSettingsresult.Data.AdditionalPaymentMethods : Array.Empty<RetrieveAllSettingsQuery.Response.AdditionalPaymentMethod>();

			foreach (var additionalPaymentMethod in serverAdditionalPaymentMethods.Where(x => x.IsAvailable))
			{
				// Every available method gets an entry even when this workstation has nothing
				// saved for it; such an entry carries only the method id and name.
				var model = new PaymentSettingsModel()
				{
					AdditionalPaymentMethodId = additionalPaymentMethod.Id,
					PaymentName = additionalPaymentMethod.Name,
				};

				// Saved workstation values are matched to a method by id, taking the first match;
				// a null list or no match leaves the entry blank.
				var worksationSettings = responseWorkstationSettings.Data.AdditionalPaymentSettings?
					.FirstOrDefault(x => x.AdditionalPaymentMethodId == additionalPaymentMethod.Id);

				if (worksationSettings != null)
				{
					model.AdditionalPaymentMethodId = worksationSettings.AdditionalPaymentMethodId;
					model.RegistryId = worksationSettings.RegistryId;
					model.PaymentFormId = worksationSettings.PaymentFormId;
					model.PaymentDocumentTypeId = worksationSettings.PaymentDocumentTypeId;
					model.PaymentDocumentSerieId = worksationSettings.PaymentDocumentSerieId;
					model.WithdrawalDocumentTypeId = worksationSettings.WithdrawalDocumentTypeId;
					model.WithdrawalDocumentSerieId = worksationSettings.WithdrawalDocumentSerieId;
				}

				// Appends without clearing first, which matches LoadSettings being called once
				// from OnInitializedAsync.
				Model.AdditionalPaymentSettings.Add(model);
			}
		}
	}

	/// <summary>
	/// Builds the save command from the model and returns only whether it succeeded. The !.Value
	/// unwraps need those fields to be non-null, and Submit calls this only after the validator has
	/// passed.
	/// </summary>
	private async Task<bool> SaveSettings()
	{
		SaveWorkstationSettingsCommand.WarehouseDocumentSettings? warehouseDocumentSettings = null;
		// The standalone warehouse document section is sent only while that feature is enabled;
		// otherwise null is sent, whatever the tab holds.
		if (Model.IsStandaloneWarehouseDocumentEnable)
		{
			warehouseDocumentSettings = new(
				Model.StandaloneWarehouseDocumentSettings.DocumentTypeId,
				Model.StandaloneWarehouseDocumentSettings.DocumentSerieId,
				Model.StandaloneWarehouseDocumentSettings.DepartmentId,
				Model.StandaloneWarehouseDocumentSettings.KindId,
				Model.StandaloneWarehouseDocumentSettings.CatalogId,
				Model.StandaloneWarehouseDocumentSettings.MarkerId
				);
		}


		var response = await Mediator.Send(new SaveWorkstationSettingsCommand(
			WorkstationId,
			Model.WarehouseId!.Value,
			Model.SalePriceTypeId,
			new(
				Model.ReceiptDocumentSettings.DocumentTypeId!.Value,
				Model.ReceiptDocumentSettings.DocumentSerieId!.Value,
				Model.ReceiptDocumentSettings.DepartmentId!.Value,
				Model.ReceiptDocumentSettings.PaymentRegistryId!.Value,
				Model.ReceiptDocumentSettings.PaymentFormId!.Value,
				Model.ReceiptDocumentSettings.KindId!.Value,
				Model.ReceiptDocumentSettings.CatalogId!.Value,
				Model.ReceiptDocumentSettings.MarkerId!.Value
				),
			new(
				Model.InvoiceDocumentSettings.DocumentTypeId!.Value,
				Model.InvoiceDocumentSettings.DocumentSerieId!.Value,
				Model.InvoiceDocumentSettings.DepartmentId!.Value,
				Model.InvoiceDocumentSettings.PaymentRegistryId!.Value,
				Model.InvoiceDocumentSettings.PaymentFormId!.Value,
				Model.InvoiceDocumentSettings.KindId!.Value,
				Model.InvoiceDocumentSettings.CatalogId!.Value,
				Model.InvoiceDocumentSettings.MarkerId!.Value
				),
			new(
				AdditionalPaymentMethodId: null,
				PaymentDocumentTypeId: Model.CashPaymentSettings.PaymentDocumentTypeId!.Value,
				PaymentDocumentSerieId: Model.CashPaymentSettings.PaymentDocumentSerieId!.Value,
				WithdrawalDocumentTypeId: Model.CashPaymentSettings.WithdrawalDocumentTypeId!.Value,
				WithdrawalDocumentSerieId: Model.CashPaymentSettings.WithdrawalDocumentSerieId!.Value,
				RegistryId: Model.CashPaymentSettings.RegistryId!.Value,
				PaymentFormId: Model.CashPaymentSettings.PaymentFormId
				),
			new(
				AdditionalPaymentMethodId: null,
				PaymentDocumentTypeId: Model.CardPaymentSettings.PaymentDocumentTypeId!.Value,
				PaymentDocumentSerieId: Model.CardPaymentSettings.PaymentDocumentSerieId!.Value,
				WithdrawalDocumentTypeId: Model.CardPaymentSettings.WithdrawalDocumentTypeId!.Value,
				WithdrawalDocumentSerieId: Model.CardPaymentSettings.WithdrawalDocumentSerieId!.Value,
				RegistryId: Model.CardPaymentSettings.RegistryId!.Value,
				PaymentFormId: Model.CardPaymentSettings.PaymentFormId
				),
			new(
				DepartmentId: Model.GiftCardSettings.DepartmentId,
				PaymentDocumentTypeId: Model.GiftCardSettings.PaymentDocumentTypeId,
				PaymentDocumentSerieId: Model.GiftCardSettings.PaymentDocumentSerieId,
				WarehouseDocumentTypeId: Model.GiftCardSettings.WarehouseDocumentTypeId,
				WarehouseDocumentSerieId: Model.GiftCardSettings.WarehouseDocumentSerieId,
				RegistryId: Model.GiftCardSettings.RegistryId,
				PaymentFormId: Model.GiftCardSettings.PaymentFormId
				),
			Model.AdditionalPaymentSettings.Select(x => new SaveWorkstationSettingsCommand.PaymentMethodSettings(
				x.AdditionalPaymentMethodId,
				x.PaymentDocumentTypeId,
				x.PaymentDocumentSerieId,
				x.WithdrawalDocumentTypeId,
				x.WithdrawalDocumentSerieId,
				x.RegistryId,
				x.PaymentFormId
				)).ToList(),
			Model.IsAdditionalPaymentEnable,
			Model.IsGiftCardEnable,
			Model.IssueWarehouseDocumentEnable,
			warehouseDocumentSettings
			));

		return response.IsSuccess;
	}

	/// <summary>
	/// Negative indexes are ignored. Otherwise the rendered index becomes the model index, and the
	/// tab's rendered flag is cleared so OnAfterRenderAsync revalidates it if it is flagged.
	/// </summary>
	private void OnActivePanelIndexChanged(int tabIndex)
	{
		if (tabIndex < 0)
		{
			return;
		}

		this.selectedTabIndex = GetModelTabIndex(tabIndex);
		isValidationRendered[selectedTabIndex] = false;
	}

	/// <summary>
	/// The first four tabs are always rendered, so their positions equal their model indexes. Later
	/// positions depend on which optional tabs exist. With additional payments off and gift card
	/// on, position 4 gives 5. With both on, position 5 moves the offset to 5 and gives 5. With
	/// additional payments on, gift card off and standalone on, position 5 gives 6. Any position
	/// left unmatched gives 6.
	/// </summary>
	private int GetModelTabIndex(int renderedTabIndex)
	{
		if (renderedTabIndex < 4)
		{
			return renderedTabIndex;
		}

		var tabeIndexOffset = 4;

		if (Model.IsAdditionalPaymentEnable && renderedTabIndex == tabeIndexOffset)
		{
			return 4;
		}

		if (Model.IsAdditionalPaymentEnable)
		{
			tabeIndexOffset++;
		}

		if (Model.IsGiftCardEnable && renderedTabIndex == tabeIndexOffset)
		{
			return 5;
		}

		return 6;
	}

	/// <summary>
	/// MudForm reports one validity value for all its fields, and it is stored against whichever
	/// tab is selected at that moment.
	/// </summary>
	private void OnIsValidChanged(bool isValid)
	{
		isInvalid[selectedTabIndex] = !isValid;
	}

	#endregion EventHandlers

	/// <summary>
	/// Trims each failing property path to its root model property:
	/// "AdditionalPaymentSettings[2].RegistryId" becomes "AdditionalPaymentSettings", and
	/// "ReceiptDocumentSettings.DepartmentId" becomes "ReceiptDocumentSettings".
	/// Model.PropertyTabIndex then maps the root to a tab. The set keeps a tab from being counted
	/// twice when several of its fields fail.
	/// </summary>
	private void MarkTabsAsFailed(IEnumerable<ValidationFailure> failures)
	{
		var failedTabs = new HashSet<int>();

		foreach (var failure in failures)
		{
			var name = failure.PropertyName;

			if (failure.PropertyName.Contains('['))
			{
				name = name[..failure.PropertyName.IndexOf('[')];
			}

			if (name.Contains('.'))
			{
				// The index comes from the untrimmed path. If the trimmed name still holds a dot,
				// that dot comes before the first bracket, so the index is the same in both
				// strings.
				name = name[..failure.PropertyName.IndexOf('.')];
			}

			failedTabs.Add(Model.PropertyTabIndex[name]);
		}

		foreach (var failedTab in failedTabs)
		{
			isInvalid[failedTab] = true;
		}
	}

	private void ResetTabsAsFailed()
	{
		for (int i = 0; i < isInvalid.Length; i++)
		{
			isInvalid[i] = false;
		}
	}

	private bool ShouldValidateForm()
	{
		return
			this.isInvalid[selectedTabIndex]
			&& !this.isValidationRendered[selectedTabIndex];
	}

	private void MarkTabAsRendered()
	{
		isValidationRendered[selectedTabIndex] = true;
	}

	/// <summary>
	/// This and the next two helpers derive a tab's badge colour, badge text and tooltip from its
	/// isInvalid flag; a clean tab gets a transparent colour and null values.
	/// </summary>
	private Color BadgeColor(int index)
	{
		return this.isInvalid[index] ? Color.Error : Color.Transparent;
	}

	private string? BadgeObject(int index)
	{
		return this.isInvalid[index] ? "!" : null;
	}

	private string? ToolTipText(int index)
	{
		return this.isInvalid[index] ? USER_ATTENTION_NEEDED : null;
	}

	#region Rendering
	/// <summary>
	/// Sequence numbers are fixed by hand, and each call site keeps its own range so Blazor can
	/// match frames between renders. Any new frame needs a number outside the existing ranges; 205
	/// is the reference capture. ValidationDelay 0 lets field validation run without a delay.
	/// </summary>
	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenComponent<MudForm>(0);
		builder.AddComponentParameter(1, "Model", Model);
		builder.AddComponentParameter(2, "Validation", FluentValidationExt.ValidateValue<SettingsModel>(ModelValidator));
		builder.AddComponentParameter(3, "ValidationDelay", 0);
		builder.AddComponentParameter(4, "IsValidChanged", EventCallback.Factory.Create<bool>(this, OnIsValidChanged));
		builder.AddAttribute(5, "ChildContent", (RenderFragment)RenderFormContent);
		builder.AddComponentReferenceCapture(205, form => mudForm = (MudForm)form);
		builder.CloseComponent();
	}

	private void RenderFormContent(RenderTreeBuilder builder)
	{
		builder.OpenComponent<MudGrid>(6);
		builder.AddComponentParameter(7, "Justify", Justify.Center);
		// The page content sits in a single grid item of width 8, centred by the grid.
		builder.AddAttribute(8, "ChildContent", (RenderFragment)(gridBuilder =>
		{
			RenderItem(gridBuilder, 9, 8, itemBuilder =>
			{
				itemBuilder.OpenComponent<MudStack>(12);
				itemBuilder.AddAttribute(13, "ChildContent", (RenderFragment)RenderStackContent);
				itemBuilder.CloseComponent();
			});
		}));
		builder.CloseComponent();
	}

	/// <summary>
	/// Stacks the header with the machine name, the tab set and the save button, in that order.
	/// </summary>
	private void RenderStackContent(RenderTreeBuilder builder)
	{
		RenderItem(builder, 14, 12, itemBuilder =>
		{
			itemBuilder.OpenElement(17, "div");
			itemBuilder.AddAttribute(18, "class", "mud-toolbar mud-toolbar-gutters mud-elevation-1");
			itemBuilder.AddAttribute(19, "style", "border-radius:var(--mud-default-borderradius)");
			itemBuilder.OpenComponent<MudText>(20);
			itemBuilder.AddComponentParameter(21, "Typo", Typo.h6);
			itemBuilder.AddAttribute(22, "ChildContent", (RenderFragment)(textBuilder =>
			{
				textBuilder.AddContent(23, "Stacja robocza ");
				textBuilder.AddContent(24, Model.MachineName);
			}));
			itemBuilder.CloseComponent();
			itemBuilder.CloseElement();
		});

		builder.OpenComponent<MudTabs>(26);
		builder.AddComponentParameter(27, "xs", "12");
		builder.AddComponentParameter(28, "Elevation", 4);
		builder.AddComponentParameter(29, "Rounded", true);
		builder.AddComponentParameter(30, "Centered", false);
		builder.AddComponentParameter(31, "Color", Color.Primary);
		// The callback reports the rendered position, which can differ from the model tab index
		// once optional tabs are hidden.
		builder.AddComponentParameter(32, "ActivePanelIndexChanged", EventCallback.Factory.Create<int>(this, OnActivePanelIndexChanged));
		builder.AddAttribute(33, "ChildContent", (RenderFragment)RenderTabs);
		builder.CloseComponent();

		builder.OpenComponent<MudButton>(198);
		builder.AddComponentParameter(199, "Variant", Variant.Text);
		builder.AddComponentParameter(200, "Color", Color.Primary);
		builder.AddComponentParameter(201, "Class", "ml-auto");
		builder.AddComponentParameter(202, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
		builder.AddAttribute(203, "ChildContent", (RenderFragment)(buttonBuilder => buttonBuilder.AddContent(204, "Zapisz")));
		builder.CloseComponent();
	}

	/// <summary>
	/// The panel order must match GetModelTabIndex: four fixed tabs, then additional payments, gift
	/// card and standalone document in that order, each present only when its flag is on.
	/// OpenTabPanel leaves the panel open, so each call is followed by its ChildContent and a
	/// CloseComponent.
	/// </summary>
	private void RenderTabs(RenderTreeBuilder builder)
	{
		OpenTabPanel(builder, 34, "Wspólne", 0);
		builder.AddAttribute(39, "ChildContent", (RenderFragment)RenderCommonTab);
		builder.CloseComponent();

		OpenTabPanel(builder, 93, "Paragon", 1);
		// The quoted name is passed on as the DocumentCharacter parameter, and the matching type
		// source limits the document types offered on this tab.
		builder.AddAttribute(98, "ChildContent", (RenderFragment)(tabBuilder =>
			RenderDocumentSettings(tabBuilder, 99, "'Paragon'", Model.ReceiptDocumentSettings, Model.ReceipintDocumentTypeDataSource)));
		builder.CloseComponent();

		OpenTabPanel(builder, 109, "Faktura", 2);
		builder.AddAttribute(114, "ChildContent", (RenderFragment)(tabBuilder =>
			RenderDocumentSettings(tabBuilder, 115, "'Faktura'", Model.InvoiceDocumentSettings, Model.InvoiceDocumentTypeDataSource)));
		builder.CloseComponent();

		OpenTabPanel(builder, 125, "Płatności", 3);
		builder.AddAttribute(130, "ChildContent", (RenderFragment)(tabBuilder =>
			RenderPaperGrid(tabBuilder, 131, gridBuilder =>
			{
				RenderItem(gridBuilder, 136, 12, itemBuilder => RenderPaymentSettings(itemBuilder, 139, Model.CashPaymentSettings));
				RenderItem(gridBuilder, 144, 12, itemBuilder =>
				{
					itemBuilder.OpenComponent<MudDivider>(147);
					itemBuilder.CloseComponent();
				});
				RenderItem(gridBuilder, 149, 12, itemBuilder => RenderPaymentSettings(itemBuilder, 152, Model.CardPaymentSettings));
			})));
		builder.CloseComponent();

		if (Model.IsAdditionalPaymentEnable)
		{
			OpenTabPanel(builder, 156, "Dodatkowe płatności", 4);
			builder.AddAttribute(161, "ChildContent", (RenderFragment)(tabBuilder =>
				RenderPaperGrid(tabBuilder, 162, gridBuilder =>
				{
					// All entries share the same sequence numbers on each pass, and a divider
					// separates entries but is not added after the last one.
					foreach (var item in Model.AdditionalPaymentSettings)
					{
						RenderItem(gridBuilder, 167, 12, itemBuilder => RenderPaymentSettings(itemBuilder, 170, item));

						if (item != Model.AdditionalPaymentSettings.LastOrDefault())
						{
							RenderItem(gridBuilder, 174, 12, itemBuilder =>
							{
								itemBuilder.OpenComponent<MudDivider>(177);
								itemBuilder.CloseComponent();
							});
						}
					}
				})));
			builder.CloseComponent();
		}

		if (Model.IsGiftCardEnable)
		{
			OpenTabPanel(builder, 178, "Karta podarunkowa", 5);
			builder.AddAttribute(183, "ChildContent", (RenderFragment)(tabBuilder =>
			{
				// The gift card tab reuses the shared registry and department sources and takes
				// its document types from the WZ list.
				tabBuilder.OpenComponent<GiftCardSettings>(184);
				tabBuilder.AddComponentParameter(185, "Model", Model.GiftCardSettings);
				tabBuilder.AddComponentParameter(186, "RegistryDataSource", Model.RegistryDataSource);
				tabBuilder.AddComponentParameter(187, "DepartmentDataSource", Model.DepartmentDataSource);
				tabBuilder.AddComponentParameter(188, "DocumentTypeDataSource", Model.WarehouseDocumentTypeDataSource);
				tabBuilder.CloseComponent();
			}));
			builder.CloseComponent();
		}

		if (Model.IsStandaloneWarehouseDocumentEnable)
		{
			OpenTabPanel(builder, 189, "Samodzielna WZ", 6);
			builder.AddAttribute(194, "ChildContent", (RenderFragment)(tabBuilder =>
			{
				tabBuilder.OpenComponent<StandaloneWarehouseDocumentSettings>(195);
				tabBuilder.AddComponentParameter(196, "Model", Model.StandaloneWarehouseDocumentSettings);
				tabBuilder.CloseComponent();
			}));
			builder.CloseComponent();
		}
	}

	private void RenderCommonTab(RenderTreeBuilder builder)
	{
		RenderPaperGrid(builder, 40, gridBuilder =>
		{
			RenderItem(gridBuilder, 45, 12, itemBuilder =>
			{
				itemBuilder.OpenComponent<MudText>(48);
				itemBuilder.AddAttribute(49, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddMarkupContent(50, "Wspólne parametry pracy")));
				itemBuilder.CloseComponent();
			});

			RenderItem(gridBuilder, 52, 6, RenderWarehouseSelect);

			RenderItem(gridBuilder, 65, 6, RenderSalePriceTypeSelect);

			// The checkbox sets IssueWarehouseDocumentEnable, which SaveSettings sends on its own,
			// apart from the standalone document section.
			RenderItem(gridBuilder, 85, 12, itemBuilder =>
			{
				itemBuilder.OpenComponent<MudCheckBox<bool>>(88);
				itemBuilder.AddComponentParameter(89, "Label", "Wystawiaj dokumenty magazynowe do dokumentów sprzedaży");
				itemBuilder.AddComponentParameter(90, "Value", Model.IssueWarehouseDocumentEnable);
				itemBuilder.AddComponentParameter(91, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => Model.IssueWarehouseDocumentEnable = value));
				itemBuilder.CloseComponent();
			});
		});
	}

	private void RenderWarehouseSelect(RenderTreeBuilder builder)
	{
		builder.OpenComponent<MudSelect<RetrieveAllWarehousesQueryReponse.Warehouse>>(55);
		builder.AddComponentParameter(56, "Label", "Magazyn");
		builder.AddComponentParameter(57, "AnchorOrigin", Origin.BottomCenter);
		// For ties validation messages to Model.Warehouse, while Value and ValueChanged bind the
		// selection to the same property.
		builder.AddComponentParameter(58, "For", (Expression<Func<RetrieveAllWarehousesQueryReponse.Warehouse>>)(() => Model.Warehouse));
		builder.AddComponentParameter(59, "Value", Model.Warehouse);
		builder.AddComponentParameter(60, "ValueChanged", EventCallback.Factory.Create<RetrieveAllWarehousesQueryReponse.Warehouse>(this, value => Model.Warehouse = value));
		builder.AddAttribute(61, "ChildContent", (RenderFragment)(selectBuilder =>
		{
			foreach (var warehouse in Model.WarehouseDataSource)
			{
				selectBuilder.OpenComponent<MudSelectItem<RetrieveAllWarehousesQueryReponse.Warehouse>>(62);
				selectBuilder.AddComponentParameter(63, "Value", warehouse);
				selectBuilder.CloseComponent();
			}
		}));
		builder.CloseComponent();
	}

	private void RenderSalePriceTypeSelect(RenderTreeBuilder builder)
	{
		builder.OpenComponent<MudSelect<RetrieveAllSalePriceTypesQueryResponse.SalePriceType>>(68);
		builder.AddComponentParameter(69, "Label", "Typ ceny sprzedaży");
		builder.AddComponentParameter(70, "AnchorOrigin", Origin.BottomCenter);
		builder.AddComponentParameter(71, "For", (Expression<Func<RetrieveAllSalePriceTypesQueryResponse.SalePriceType>>)(() => Model.SalePriceType));
		builder.AddComponentParameter(72, "Value", Model.SalePriceType);
		builder.AddComponentParameter(73, "ValueChanged", EventCallback.Factory.Create<RetrieveAllSalePriceTypesQueryResponse.SalePriceType>(this, value => Model.SalePriceType = value));
		builder.AddAttribute(74, "ChildContent", (RenderFragment)(selectBuilder =>
		{
			// A null first item labelled as the default lets the user leave the sale price type
			// unset; SalePriceTypeId is sent as nullable.
			selectBuilder.OpenComponent<MudSelectItem<RetrieveAllSalePriceTypesQueryResponse.SalePriceType>>(75);
			selectBuilder.AddComponentParameter(76, "Value", (RetrieveAllSalePriceTypesQueryResponse.SalePriceType?)null);
			selectBuilder.AddAttribute(77, "ChildContent", (RenderFragment)(itemBuilder => itemBuilder.AddMarkupContent(78, "Domyślny")));
			selectBuilder.CloseComponent();

			foreach (var type in Model.SalePriceTypeDataSource)
			{
				selectBuilder.OpenComponent<MudSelectItem<RetrieveAllSalePriceTypesQueryResponse.SalePriceType>>(79);
				selectBuilder.AddComponentParameter(80, "Value", type);
				// Price types stay listed but cannot be chosen unless they are active and of kind
				// Brutto.
				selectBuilder.AddComponentParameter(81, "Disabled", !type.Active || type.Kind != LorvomexEnums.PriceKind.Brutto);
				selectBuilder.AddAttribute(82, "ChildContent", (RenderFragment)(itemBuilder => itemBuilder.AddContent(83, type.Name)));
				selectBuilder.CloseComponent();
			}
		}));
		builder.CloseComponent();
	}

	/// <summary>
	/// Takes nine sequence numbers starting at sequence; the callers place them between their panel
	/// numbers.
	/// </summary>
	private void RenderDocumentSettings(
		RenderTreeBuilder builder,
		int sequence,
		string documentCharacter,
		DocumentSettingsModel model,
		IReadOnlyList<RetrieveDocumentTypesByCharacterQueryResponse.DocumentType> documentTypeDataSource)
	{
		builder.OpenComponent<DocumentSettings>(sequence);
		builder.AddComponentParameter(sequence + 1, "DocumentCharacter", documentCharacter);
		builder.AddComponentParameter(sequence + 2, "Model", model);
		builder.AddComponentParameter(sequence + 3, "PaymentRegistryDataSource", Model.RegistryDataSource);
		builder.AddComponentParameter(sequence + 4, "DepartmentDataSource", Model.DepartmentDataSource);
		builder.AddComponentParameter(sequence + 5, "DocumentTypeDataSource", documentTypeDataSource);
		builder.AddComponentParameter(sequence + 6, "SaleCatalogDataSource", Model.SaleCatalogDataSource);
		builder.AddComponentParameter(sequence + 7, "SaleKindDataSource", Model.SaleKindDataSource);
		builder.AddComponentParameter(sequence + 8, "SaleMarkerDataSource", Model.SaleMarkerDataSource);
		builder.CloseComponent();
	}

	/// <summary>
	/// Takes four sequence numbers. The entry's own model supplies the name and values, and the
	/// page supplies the registry source.
	/// </summary>
	private void RenderPaymentSettings(RenderTreeBuilder builder, int sequence, PaymentSettingsModel model)
	{
		builder.OpenComponent<PaymentSettings>(sequence);
		builder.AddComponentParameter(sequence + 1, "PaymentName", model.PaymentName);
		builder.AddComponentParameter(sequence + 2, "RegistryDataSource", Model.RegistryDataSource);
		builder.AddComponentParameter(sequence + 3, "Model", model);
		builder.CloseComponent();
	}

	/// <summary>
	/// Takes sequence through sequence + 4 and leaves the panel open; the caller adds ChildContent
	/// at sequence + 5 and closes it.
	/// </summary>
	private void OpenTabPanel(RenderTreeBuilder builder, int sequence, string text, int index)
	{
		builder.OpenComponent<MudTabPanel>(sequence);
		builder.AddComponentParameter(sequence + 1, "Text", text);
		builder.AddComponentParameter(sequence + 2, "BadgeData", BadgeObject(index));
		builder.AddComponentParameter(sequence + 3, "BadgeColor", BadgeColor(index));
		builder.AddComponentParameter(sequence + 4, "ToolTip", ToolTipText(index));
	}

	/// <summary>
	/// Takes five sequence numbers and wraps the content in a padded paper holding a grid.
	/// </summary>
	private static void RenderPaperGrid(RenderTreeBuilder builder, int sequence, RenderFragment gridContent)
	{
		builder.OpenComponent<MudPaper>(sequence);
		builder.AddComponentParameter(sequence + 1, "Class", "pa-4");
		builder.AddAttribute(sequence + 2, "ChildContent", (RenderFragment)(paperBuilder =>
		{
			paperBuilder.OpenComponent<MudGrid>(sequence + 3);
			paperBuilder.AddAttribute(sequence + 4, "ChildContent", gridContent);
			paperBuilder.CloseComponent();
		}));
		builder.CloseComponent();
	}

	/// <summary>
	/// Takes three sequence numbers; xs is the item's column span on extra-small screens in
	/// MudBlazor's 12-column grid.
	/// </summary>
	private static void RenderItem(RenderTreeBuilder builder, int sequence, int xs, RenderFragment itemContent)
	{
		builder.OpenComponent<MudItem>(sequence);
		builder.AddComponentParameter(sequence + 1, "xs", xs);
		builder.AddAttribute(sequence + 2, "ChildContent", itemContent);
		builder.CloseComponent();
	}
	#endregion Rendering
}
