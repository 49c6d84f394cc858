/*
 * Runs the settings page as a hand-built render tree. It loads sale price types, products and
 * stored settings through the mediator into one shared SettingsModel, shows that model in four
 * tabs, and sends every value back in a single save command. Validation has two layers: MudForm
 * checks fields as they render, and on submit a FluentValidation pass over the whole model maps
 * each failure to a tab and puts a badge on that tab. The payment-method and gift-card tables
 * share backup, reset and commit callbacks, which keep a copy of the row being edited and lock add
 * and delete while a row is open.
 */
using System.Linq.Expressions;
using FluentValidation;
using FluentValidation.Results;
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Severity = MudBlazor.Severity;
using Lorvomex.Detal.Server.Application.Features.Common.Commands;
using Lorvomex.Detal.Server.Application.Features.Common.Queries;
using Lorvomex.Detal.Server.Application.Features.Common.Responses;
using Lorvomex.Detal.Server.Application.Features.Products.Queries;
using Lorvomex.Detal.Server.Application.Features.Products.Responses;
using Lorvomex.Detal.Server.Auth.Attributes;
using Lorvomex.Detal.Server.Shared.Extensions;
using Lorvomex.Detal.Server.Shared.WellKnown;
using Lorvomex.Detal.Server.Shared.Wrappers;
using Lorvomex.Detal.Server.WebApi.BlazorServices;
using Lorvomex.Detal.Server.WebApi.Pages.Settings.Models;
using Lorvomex.Detal.Server.WebApi.Pages.Settings.Validators;
using Lorvomex.Detal.Server.WebApi.Utilty;
using static Lorvomex.Detal.Server.Shared.WellKnown.Setting;
using static Lorvomex.Detal.Server.Shared.WellKnown.LorvomexEnums;
using Lorvomex.Detal.Server.Application.Features;

namespace Lorvomex.Detal.Server.WebApi.Pages.Settings;

[CookieAuthorize(Permission.LORVOMEX_SETTINGS)]
[Route("/Settings/")]
public class Settings : ComponentBase
{
	/// <summary>
	/// Shown both as the warning snackbar after a failed submit and as the tooltip on every tab
	/// flagged as invalid.
	/// </summary>
	protected const string USER_ATTENTION_NEEDED = "Ustawienia wymagają uwagi użytkownika";

	/// <summary>
	/// One flag per tab. Indexes 0 to 3 follow the order of the AddTabPanel calls in BuildTabs. A
	/// true flag makes the tab show a "!" badge. The size must match the tab count, or the badge
	/// helpers index out of range.
	/// </summary>
	private readonly bool[] isInvalid = new bool[4];
	/// <summary>
	/// Records, per tab, whether the form has already been re-validated since the tab was last
	/// opened. OnActivePanelIndexChanged clears the flag, so the re-validation runs once per visit
	/// and not on every render.
	/// </summary>
	private readonly bool[] isValidationRendered = new bool[4];
	/// <summary>
	/// Starts at 0 and changes only through ActivePanelIndexChanged, so it assumes the tabs open on
	/// the first panel.
	/// </summary>
	private int selectedTabIndex = 0;
	/// <summary>
	/// Set only when the settings query succeeds. Submit refuses to save while it is false, so a
	/// failed load never sends default values over the stored ones.
	/// </summary>
	private bool settingsLoaded;
	/// <summary>
	/// Assigned by the reference capture in BuildRenderTree. It stays unset until the first render,
	/// and Submit and OnAfterRenderAsync call Validate on it.
	/// </summary>
	private MudForm mudForm = default!;
	/// <summary>
	/// Captured through AddEditableTable so that NewItem can put a freshly added row straight into
	/// edit mode.
	/// </summary>
	private MudTable<AdditionalPaymentMethodModel> tableAdditionalPayments = default!;
	private MudTable<GiftCardModel> tableGiftCards = default!;

	[Inject] protected IMediator Mediator { get; private set; } = default!;
	[Inject] protected ISnackbar Snackbar { get; private set; } = default!;
	[Inject] private DefaultDialogService DefaultDialogService { get; set; } = default!;

	/// <summary>
	/// The one model instance that every render, load and save reads and writes. It is never
	/// replaced, so the bindings created in the render methods keep pointing at it.
	/// </summary>
	protected SettingsModel Model { get; } = new();
	protected SettingModelValidator ModelValidator { get; } = new();
	protected AdditionalPaymentMethodModelValidator AdditionalPaymentMethodModelValidator { get; } = new();

	/// <summary>
	/// Both loads run at the same time and write to different model properties. LoadSettings awaits
	/// the product load itself, because resolving gift cards needs ProductsDataSource.
	/// </summary>
	protected override Task OnInitializedAsync()
	{
		return Task.WhenAll(
			LoadSalePriceTypeDataSource(),
			LoadSettings()
		);
	}

	protected override async Task OnAfterRenderAsync(bool firstRender)
	{
		// No submit can have happened before the first render, so no tab can be flagged yet.
		if (firstRender)
		{
			return;
		}

		// Example: a submit fails on tabs 1 and 3, which sets isInvalid[1] and isInvalid[3].
		// Opening tab 3 clears isValidationRendered[3]. After that render the form validates
		// again, so the fields now on screen show their errors. The tab is then marked as
		// rendered, and later renders skip this step until the tab is opened again.
		if (ShouldValidateForm())
		{
			await mudForm.Validate();
			MarkTabAsRendered();
		}
	}

	private async Task Submit()
	{
		if (!settingsLoaded)
		{
			Snackbar.Add("Nie wczytano ustawień, zapis jest niemożliwy", Severity.Error);
			return;
		}

		// Shows field-level messages on the fields currently rendered. Whether to save is decided
		// by the model validator below, which also checks fields on tabs that are not shown.
		await mudForm.Validate();

		// The pattern binds validationResult only when the result is invalid.
		if (await ModelValidator.ValidateAsync(Model) is { IsValid: false } validationResult)
		{
			// Only failing tabs are set here. Flags left over from an earlier failure stay set
			// until a submit passes validation.
			MarkTabsAsFailed(validationResult.Errors);
			Snackbar.Add(USER_ATTENTION_NEEDED, Severity.Warning);
			return;
		}

		// Flags are cleared as soon as validation passes, whatever the save result turns out to
		// be.
		ResetTabsAsFailed();

		var result = await SaveSettings();
		if (result.IsSuccess)
		{
			Snackbar.Add("Pomyślnie zapisano ustawienia", Severity.Success);
		}
		else if (result.ErrorCode == ErrorCode.GIFT_CARD_DELETION_ALREADY_IN_USE)
		{
			Snackbar.Add("Nie można usunąć karty, która została już wydana.", Severity.Error);
		}
		else
		{
			Snackbar.Add("Wystąpił błąd podczas zapisu ustawień", Severity.Error);
		}
	}

	private async Task NewItem()
	{
		// Null id and name with availability on. IsNew makes a later cancel remove the row instead
		// of restoring it from the backup.
		AdditionalPaymentMethodModel newMethod = new(null, null, true) { IsNew = true };
		Model.AdditionalPaymentMethods.Add(newMethod);
		await Task.Delay(10); // fix mud table for lack of disable  add button when another add button is pressed when previous new row is not commited
		// The row is backed up and add/remove is locked before the table is told to show this row
		// in its editing template.
		BackupItem(newMethod);
		tableAdditionalPayments.SetEditingItem(newMethod);
	}

	private async Task GiftCardNewItem()
	{
		// Starts at value 0, so the numeric field's greater-than-zero rule flags the row until a
		// value is entered.
		GiftCardModel newGiftCard = new(null, 0m, null) { IsNew = true };
		Model.GiftCards.Add(newGiftCard);
		await Task.Delay(10); // fix mud table for lack of disable add button when another add button is pressed when previous new row is not commited
		BackupItem(newGiftCard);
		tableGiftCards.SetEditingItem(newGiftCard);
	}

	/// <summary>
	/// Trims the query. A null or blank query returns every product. Otherwise a product matches
	/// when its Name or Code contains the text, ignoring case, and a null name or code counts as no
	/// match. Example: "  ab " becomes "ab" and matches code "AB12". Each match is wrapped in an
	/// option, and the result is returned as an already completed task.
	/// </summary>
	protected Task<IEnumerable<GiftCardProductOption>> SearchGiftCardProducts(string searchText)
	{
		var normalizedSearchText = searchText?.Trim();
		var products = string.IsNullOrEmpty(normalizedSearchText)
			? Model.ProductsDataSource
			: Model.ProductsDataSource.Where(product =>
				(product.Name?.Contains(normalizedSearchText, StringComparison.OrdinalIgnoreCase) ?? false) ||
				(product.Code?.Contains(normalizedSearchText, StringComparison.OrdinalIgnoreCase) ?? false));

		return Task.FromResult(products.Select(product => new GiftCardProductOption(product)));
	}

	/// <summary>
	/// A null product gives a null option, so the autocomplete shows no selection.
	/// </summary>
	protected static GiftCardProductOption? GetGiftCardProductOption(RetrieveProductsQueryResponse.Product? product)
		=> product == null ? null : new GiftCardProductOption(product);

	/// <summary>
	/// Clearing the autocomplete passes a null option, which leaves the gift card with no product.
	/// </summary>
	protected static void SetGiftCardProduct(GiftCardModel giftCard, GiftCardProductOption? option)
		=> giftCard.Product = option?.Product;

	/// <summary>
	/// Called from NewItem and, through RowEditPreview, when the table's edit button is pressed. It
	/// takes object because the table callbacks are Action&lt;object&gt;. There is one backup slot
	/// per table, which works because the table blocks switching rows while one is being edited.
	/// </summary>
	private void BackupItem(object item)
	{
		if (item is AdditionalPaymentMethodModel additionalPaymentMethodModel)
		{
			Model.AdditionalPaymentMethodBeforeEdit = additionalPaymentMethodModel.Copy();
			Model.CanAddRemoveAdditionalPaymentMethod = false;
		}
		if (item is GiftCardModel giftCardModel)
		{
			Model.GiftCardModelBeforeEdit = giftCardModel.Copy();
			Model.CanAddRemoveGiftCard = false;
		}

		// Re-renders so the toolbar and delete buttons pick up the lock.
		StateHasChanged();
	}

	/// <summary>
	/// Runs when an edit is cancelled. A new row is removed from its list. An existing row gets
	/// back only the fields its editing template can change: Name and IsAvailable, or Value and
	/// Product. Add and remove are unlocked again.
	/// </summary>
	private void ResetItem(object item)
	{
		if (item is AdditionalPaymentMethodModel additionalPaymentMethodModel)
		{
			Model.CanAddRemoveAdditionalPaymentMethod = true;
			if (additionalPaymentMethodModel.IsNew)
			{
				Model.AdditionalPaymentMethods.Remove(additionalPaymentMethodModel);
			}
			else
			{
				additionalPaymentMethodModel.Name = Model.AdditionalPaymentMethodBeforeEdit.Name;
				additionalPaymentMethodModel.IsAvailable = Model.AdditionalPaymentMethodBeforeEdit.IsAvailable;
			}
		}
		if (item is GiftCardModel giftCardModel)
		{
			Model.CanAddRemoveGiftCard = true;
			if (giftCardModel.IsNew)
			{
				Model.GiftCards.Remove(giftCardModel);
			}
			else
			{
				giftCardModel.Value = Model.GiftCardModelBeforeEdit.Value;
				giftCardModel.Product = Model.GiftCardModelBeforeEdit.Product;
			}
		}

		StateHasChanged();
	}

	/// <summary>
	/// Runs when an edit is committed. Clearing IsNew makes a later cancel restore the row instead
	/// of removing it. Nothing is sent to the server until Submit.
	/// </summary>
	private void CommitItem(object item)
	{
		if (item is AdditionalPaymentMethodModel additionalPaymentMethodModel)
		{
			additionalPaymentMethodModel.IsNew = false;
			Model.CanAddRemoveAdditionalPaymentMethod = true;
		}
		if (item is GiftCardModel giftCardModel)
		{
			giftCardModel.IsNew = false;
			Model.CanAddRemoveGiftCard = true;
		}

		StateHasChanged();
	}

	/// <summary>
	/// Deletes only from the in-memory list. The change reaches the server with the next save,
	/// which may reject an issued gift card.
	/// </summary>
	private void DeleteItem(AdditionalPaymentMethodModel item) => Model.AdditionalPaymentMethods.Remove(item);
	private void DeleteGiftCardItem(GiftCardModel item) => Model.GiftCards.Remove(item);

	private async Task LoadSalePriceTypeDataSource()
	{
		var response = await Mediator.Send(new RetrieveAllSalePriceTypesQuery());
		// On failure the list is empty and the select offers no options, with no message.
		Model.SalePriceTypeDataSource = response.IsSuccess ? response.Data.SalePriceTypes : [];
	}

	private async Task LoadProductsDataSource()
	{
		var productsResponse = await Mediator.Send(new RetrieveAllProductsQuery());
		// Keeps only products of type ITEM, ordered by code. This list feeds both the gift-card
		// autocomplete and the lookup of each saved card's ProductId.
		Model.ProductsDataSource = productsResponse.IsSuccess
			? productsResponse.Data.Products
				.Where(x => x.Type == ProductType.ITEM)
				.OrderBy(x => x.Code)
				.ToList()
			: [];
	}

	private async Task LoadSettings()
	{
		// Awaited first so the gift-card lookup below can find products. If the product query
		// failed, the list is empty and every card gets a null Product.
		await LoadProductsDataSource();
		var response = await Mediator.Send(new RetrieveAllSettingsQuery());
		if (!response.IsSuccess)
		{
			Snackbar.Add("Wystąpił błąd podczas wczytywania ustawień", Severity.Error);
			return;
		}

		// Set before mapping, so once the query succeeds, saving is allowed.
		settingsLoaded = true;

		Model.ClientNumber = SettingsFinder.FindStringValue(response.Data.Settings, CLIENT_NUMBER);
		Model.AccountManagerName = SettingsFinder.FindStringValue(response.Data.Settings, ACCOUNT_MANAGER_NAME);
		Model.AccountManagerPhone = SettingsFinder.FindStringValue(response.Data.Settings, ACCOUNT_MANAGER_PHONE);
		Model.AccountManagerEmail = SettingsFinder.FindStringValue(response.Data.Settings, ACCOUNT_MANAGER_EMAIL);
		// A flag that is missing, or that FindBoolValue cannot read, falls back to false.
		Model.AdditionalPaymentEnabled = SettingsFinder.FindBoolValue(response.Data.Settings, ADDITIONAL_PAYMENT_METHOD_ENABLE) ?? false;
		Model.GiftCardEnabled = SettingsFinder.FindBoolValue(response.Data.Settings, GIFT_CARD_ENABLE) ?? false;
		Model.RequireVerificationBeforeOpenDrawer = SettingsFinder.FindBoolValue(response.Data.Settings, REQUIRE_VERIFICATION_BEFORE_OPEN_DRAWER) ?? false;
		Model.IncludeContractorDiscountPercentage = SettingsFinder.FindBoolValue(response.Data.Settings, INCLUDE_CONTRACTOR_DISCOUNT_PERCENTAGE) ?? false;
		Model.InformAboutOutOfStockProducts = SettingsFinder.FindBoolValue(response.Data.Settings, INFORM_ABOUT_OUT_OF_STOCK_PTODUCT) ?? false;
		Model.InformAboutMissingClientCardBeforePayment = SettingsFinder.FindBoolValue(response.Data.Settings, INFORM_ABOUT_MISSING_CLIENT_CARD_BEFORE_PAYMENT) ?? false;
		Model.AllowIssuingWarehouseDocumentWithoutSaleDocument = SettingsFinder.FindBoolValue(response.Data.Settings, ALLOW_ISSUING_WAREHOUSE_DOCUMENT_WITHOUT_SALE_DOCUMENT) ?? false;
		// The stored id is cast to the enum, and a missing id falls back to SalePriceType.Base.
		Model.SalePriceTypeId = (SalePriceType?)SettingsFinder.FindId(response.Data.Settings, SALE_PRICE) ?? SalePriceType.Base;

		// The list is cleared before refilling, so a repeated load does not duplicate rows.
		Model.AdditionalPaymentMethods.Clear();
		foreach (RetrieveAllSettingsQuery.Response.AdditionalPaymentMethod method in response.Data.AdditionalPaymentMethods)
		{
			Model.AdditionalPaymentMethods.Add(new AdditionalPaymentMethodModel(method.Id, method.Name, method.IsAvailable));
		}

		Model.GiftCards.Clear();
		foreach (var giftCard in response.Data.GiftCards)
		{
			// A card whose product is not in the filtered list gets a null Product and shows an
			// empty name.
			Model.GiftCards.Add(new GiftCardModel(giftCard.Id, giftCard.Value, Model.ProductsDataSource.FirstOrDefault(x => x.Id == giftCard.ProductId)));
		}
	}

	/// <summary>
	/// Builds one command from twelve settings, each created from the constant's name, the constant
	/// itself and the model value. It also carries the complete current lists of payment methods
	/// and gift cards. Rows deleted locally are simply left out of those lists, and new rows go
	/// with a null Id.
	/// </summary>
	private async Task<IResult> SaveSettings()
	{
		return await Mediator.Send(new SaveSettingCommand([
			SaveSettingCommand.Setting.Create(nameof(CLIENT_NUMBER), CLIENT_NUMBER, Model.ClientNumber),
			SaveSettingCommand.Setting.Create(nameof(ACCOUNT_MANAGER_NAME), ACCOUNT_MANAGER_NAME, Model.AccountManagerName),
			SaveSettingCommand.Setting.Create(nameof(ACCOUNT_MANAGER_PHONE), ACCOUNT_MANAGER_PHONE, Model.AccountManagerPhone),
			SaveSettingCommand.Setting.Create(nameof(ACCOUNT_MANAGER_EMAIL), ACCOUNT_MANAGER_EMAIL, Model.AccountManagerEmail),
			SaveSettingCommand.Setting.Create(nameof(SALE_PRICE), SALE_PRICE, (int?)Model.SalePriceTypeId),
			SaveSettingCommand.Setting.Create(nameof(ADDITIONAL_PAYMENT_METHOD_ENABLE), ADDITIONAL_PAYMENT_METHOD_ENABLE, Model.AdditionalPaymentEnabled),
			SaveSettingCommand.Setting.Create(nameof(GIFT_CARD_ENABLE), GIFT_CARD_ENABLE, Model.GiftCardEnabled),
			SaveSettingCommand.Setting.Create(nameof(REQUIRE_VERIFICATION_BEFORE_OPEN_DRAWER), REQUIRE_VERIFICATION_BEFORE_OPEN_DRAWER, Model.RequireVerificationBeforeOpenDrawer),
			SaveSettingCommand.Setting.Create(nameof(INCLUDE_CONTRACTOR_DISCOUNT_PERCENTAGE), INCLUDE_CONTRACTOR_DISCOUNT_PERCENTAGE, Model.IncludeContractorDiscountPercentage),
			SaveSettingCommand.Setting.Create(nameof(INFORM_ABOUT_OUT_OF_STOCK_PTODUCT), INFORM_ABOUT_OUT_OF_STOCK_PTODUCT, Model.InformAboutOutOfStockProducts),
			SaveSettingCommand.Setting.Create(nameof(INFORM_ABOUT_MISSING_CLIENT_CARD_BEFORE_PAYMENT), INFORM_ABOUT_MISSING_CLIENT_CARD_BEFORE_PAYMENT, Model.InformAboutMissingClientCardBeforePayment),
			SaveSettingCommand.Setting.Create(nameof(ALLOW_ISSUING_WAREHOUSE_DOCUMENT_WITHOUT_SALE_DOCUMENT), ALLOW_ISSUING_WAREHOUSE_DOCUMENT_WITHOUT_SALE_DOCUMENT, Model.AllowIssuingWarehouseDocumentWithoutSaleDocument),
		],
		Model.AdditionalPaymentMethods.Select(x => new SaveSettingCommand.AdditionalPaymentMethod(x.Id, x.Name, x.IsAvailable)).ToList(),
		Model.GiftCards.Select(x => new SaveSettingCommand.GiftCard(x.Id, x.Value, x.ProductId)).ToList(),
		false));
	}

	/// <summary>
	/// Clearing the rendered flag makes OnAfterRenderAsync re-validate the newly shown tab if that
	/// tab is flagged.
	/// </summary>
	private void OnActivePanelIndexChanged(int tabIndex)
	{
		selectedTabIndex = tabIndex;
		isValidationRendered[selectedTabIndex] = false;
	}

	/// <summary>
	/// MudForm reports one validity for the whole form, and it is stored against whichever tab is
	/// selected.
	/// </summary>
	private void OnIsValidChanged(bool isValid)
	{
		isInvalid[selectedTabIndex] = !isValid;
	}

	/// <summary>
	/// FluentValidation names collection failures like "AdditionalPaymentMethods[2].Name". Cutting
	/// at the first '[' gives "AdditionalPaymentMethods", which PropertyTabIndex maps to a tab. The
	/// set removes duplicates, so many failures on one tab mark it once.
	/// </summary>
	private void MarkTabsAsFailed(IEnumerable<ValidationFailure> failures)
	{
		var failedTabs = new HashSet<int>();

		foreach (var failure in failures)
		{
			var modelProperty = failure.PropertyName;

			if (failure.PropertyName.Contains('['))
			{
				modelProperty = modelProperty[..failure.PropertyName.IndexOf('[')];
			}

			failedTabs.Add(Model.PropertyTabIndex[modelProperty]);
		}

		foreach (var tabIndex in failedTabs)
		{
			isInvalid[tabIndex] = true;
		}
	}

	private void ResetTabsAsFailed()
	{
		for (var i = 0; i < isInvalid.Length; i++)
		{
			isInvalid[i] = false;
		}
	}

	/// <summary>
	/// Re-validation is needed only when the current tab is flagged and has not yet been validated
	/// during this visit.
	/// </summary>
	private bool ShouldValidateForm()
	{
		return isInvalid[selectedTabIndex] && !isValidationRendered[selectedTabIndex];
	}

	private void MarkTabAsRendered()
	{
		isValidationRendered[selectedTabIndex] = true;
	}

	/// <summary>
	/// The badge, color and tooltip helpers all read the same isInvalid index. A null result means
	/// no badge or tooltip is shown.
	/// </summary>
	private Color BadgeColor(int index)
	{
		return isInvalid[index] ? Color.Error : Color.Transparent;
	}

	private string? BadgeObject(int index)
	{
		return isInvalid[index] ? "!" : null;
	}

	private string? ToolTipText(int index)
	{
		return isInvalid[index] ? USER_ATTENTION_NEEDED : null;
	}

	/// <summary>
	/// Each method uses its own fixed sequence numbers. Helpers open a region, so they can start
	/// again from 0 without clashing with the caller's numbers. The Validation delegate runs the
	/// model validator field by field. A ValidationDelay of 0 validates on every change.
	/// </summary>
	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenComponent<MudForm>(0);
		builder.AddComponentParameter(1, "Model", Model);
		builder.AddComponentParameter(2, "Validation", FluentValidationExt.ValidateValue<SettingsModel>(ModelValidator));
		builder.AddComponentParameter(3, "ValidationDelay", 0);
		builder.AddComponentParameter(4, "IsValidChanged", EventCallback.Factory.Create<bool>(this, OnIsValidChanged));
		AddChildContent(builder, 5, BuildFormContent);
		// Runs on each render and keeps mudForm pointing at the live form instance.
		builder.AddComponentReferenceCapture(6, component => mudForm = (MudForm)component);
		builder.CloseComponent();
	}

	/// <summary>
	/// Puts the stack in a centered grid item that spans 8 of the grid's columns.
	/// </summary>
	private void BuildFormContent(RenderTreeBuilder builder)
	{
		builder.OpenComponent<MudGrid>(0);
		builder.AddComponentParameter(1, "Justify", Justify.Center);
		AddChildContent(builder, 2, gridBuilder =>
		{
			gridBuilder.OpenComponent<MudItem>(0);
			gridBuilder.AddComponentParameter(1, "xs", 8);
			AddChildContent(gridBuilder, 2, itemBuilder =>
			{
				itemBuilder.OpenComponent<MudStack>(0);
				AddChildContent(itemBuilder, 1, BuildStackContent);
				itemBuilder.CloseComponent();
			});
			gridBuilder.CloseComponent();
		});
		builder.CloseComponent();
	}

	/// <summary>
	/// The tabs come first, then the save button, which runs Submit.
	/// </summary>
	private void BuildStackContent(RenderTreeBuilder builder)
	{
		builder.OpenComponent<MudTabs>(0);
		builder.AddComponentParameter(1, "xs", "12");
		builder.AddComponentParameter(2, "Elevation", 4);
		builder.AddComponentParameter(3, "Rounded", true);
		builder.AddComponentParameter(4, "Centered", false);
		builder.AddComponentParameter(5, "Color", Color.Primary);
		builder.AddComponentParameter(6, "ActivePanelIndexChanged", EventCallback.Factory.Create<int>(this, OnActivePanelIndexChanged));
		AddChildContent(builder, 7, BuildTabs);
		builder.CloseComponent();

		builder.OpenComponent<MudButton>(8);
		builder.AddComponentParameter(9, "Variant", Variant.Text);
		builder.AddComponentParameter(10, "Color", Color.Primary);
		builder.AddComponentParameter(11, "Class", "ml-auto");
		builder.AddComponentParameter(12, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
		AddChildContent(builder, 13, buttonBuilder => buttonBuilder.AddContent(0, "Zapisz"));
		builder.CloseComponent();
	}

	/// <summary>
	/// The indexes passed here are the ones used by isInvalid, isValidationRendered and the tab
	/// lookup in MarkTabsAsFailed. Reordering the tabs means changing all of them together.
	/// </summary>
	private void BuildTabs(RenderTreeBuilder builder)
	{
		AddTabPanel(builder, 0, "Opiekun", BuildAccountManagerTab);
		AddTabPanel(builder, 1, "Parametry pracy", BuildWorkParametersTab);
		AddTabPanel(builder, 2, "Dodatkowe metody płatności", BuildAdditionalPaymentMethodsTab);
		AddTabPanel(builder, 3, "Karty podarunkowe", BuildGiftCardsTab);
	}

	/// <summary>
	/// A region per tab keeps sequence numbers stable. Badge and tooltip are recomputed from
	/// isInvalid on every render.
	/// </summary>
	private void AddTabPanel(RenderTreeBuilder builder, int index, string text, RenderFragment content)
	{
		builder.OpenRegion(index);
		builder.OpenComponent<MudTabPanel>(0);
		builder.AddComponentParameter(1, "Text", text);
		builder.AddComponentParameter(2, "BadgeData", BadgeObject(index));
		builder.AddComponentParameter(3, "BadgeColor", BadgeColor(index));
		builder.AddComponentParameter(4, "ToolTip", ToolTipText(index));
		AddChildContent(builder, 5, panelBuilder =>
		{
			panelBuilder.OpenComponent<MudPaper>(0);
			panelBuilder.AddComponentParameter(1, "Class", "pa-4");
			AddChildContent(panelBuilder, 2, content);
			panelBuilder.CloseComponent();
		});
		builder.CloseComponent();
		builder.CloseRegion();
	}

	/// <summary>
	/// Each field gets a For expression, which the form validation uses to identify the property,
	/// plus the current value and a setter.
	/// </summary>
	private void BuildAccountManagerTab(RenderTreeBuilder builder)
	{
		builder.OpenComponent<MudGrid>(0);
		AddChildContent(builder, 1, gridBuilder =>
		{
			// The xs value 12 spans the full row and 6 spans half of it, so the phone and email
			// fields share a row.
			AddTextFieldItem(gridBuilder, 0, 12, "Numer klienta", () => Model.ClientNumber, Model.ClientNumber, value => Model.ClientNumber = value);
			AddTextFieldItem(gridBuilder, 1, 12, "Nazwa opiekuna", () => Model.AccountManagerName, Model.AccountManagerName, value => Model.AccountManagerName = value);
			AddTextFieldItem(gridBuilder, 2, 6, "Numer telefonu", () => Model.AccountManagerPhone, Model.AccountManagerPhone, value => Model.AccountManagerPhone = value);
			AddTextFieldItem(gridBuilder, 3, 6, "Adres email", () => Model.AccountManagerEmail, Model.AccountManagerEmail, value => Model.AccountManagerEmail = value);
		});
		builder.CloseComponent();
	}

	private void BuildWorkParametersTab(RenderTreeBuilder builder)
	{
		builder.OpenComponent<MudGrid>(0);
		AddChildContent(builder, 1, gridBuilder =>
		{
			gridBuilder.OpenComponent<MudItem>(0);
			gridBuilder.AddComponentParameter(1, "xs", 6);
			AddChildContent(gridBuilder, 2, BuildSalePriceTypeSelect);
			gridBuilder.CloseComponent();

			AddCheckBoxItem(gridBuilder, 3, "Wymagaj potwierdzenia przed otwarciem szuflady", Model.RequireVerificationBeforeOpenDrawer, value => Model.RequireVerificationBeforeOpenDrawer = value);
			AddCheckBoxItem(gridBuilder, 4, "Uwzględnij rabat procentowy z kartoteki kontrahenta", Model.IncludeContractorDiscountPercentage, value => Model.IncludeContractorDiscountPercentage = value);
			AddCheckBoxItem(gridBuilder, 5, "Ostrzegaj o braku towaru na stanie", Model.InformAboutOutOfStockProducts, value => Model.InformAboutOutOfStockProducts = value);
			AddCheckBoxItem(gridBuilder, 6, "Ostrzegaj o braku zeskanowania karty lojalnościowej", Model.InformAboutMissingClientCardBeforePayment, value => Model.InformAboutMissingClientCardBeforePayment = value);
			AddCheckBoxItem(gridBuilder, 7, "Zezwalaj na wystawianie samego WZ bez dokumentów sprzedaży", Model.AllowIssuingWarehouseDocumentWithoutSaleDocument, value => Model.AllowIssuingWarehouseDocumentWithoutSaleDocument = value);
		});
		builder.CloseComponent();
	}

	/// <summary>
	/// The For expression ties the select to the model property for form validation.
	/// </summary>
	private void BuildSalePriceTypeSelect(RenderTreeBuilder builder)
	{
		Expression<Func<RetrieveAllSalePriceTypesQueryResponse.SalePriceType>> salePriceTypeField = () => Model.SalePriceType;

		builder.OpenComponent<MudSelect<RetrieveAllSalePriceTypesQueryResponse.SalePriceType>>(0);
		builder.AddComponentParameter(1, "Label", "Typ ceny sprzedaży");
		builder.AddComponentParameter(2, "AnchorOrigin", Origin.BottomCenter);
		builder.AddComponentParameter(3, "For", salePriceTypeField);
		builder.AddComponentParameter(4, "Value", Model.SalePriceType);
		builder.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<RetrieveAllSalePriceTypesQueryResponse.SalePriceType>(this, value => Model.SalePriceType = value));
		AddChildContent(builder, 6, selectBuilder =>
		{
			foreach (var type in Model.SalePriceTypeDataSource)
			{
				selectBuilder.OpenComponent<MudSelectItem<RetrieveAllSalePriceTypesQueryResponse.SalePriceType>>(0);
				selectBuilder.AddComponentParameter(1, "Value", type);
				// Inactive price types and kinds other than Sale still appear in the list but
				// cannot be chosen.
				selectBuilder.AddComponentParameter(2, "Disabled", !type.Active || type.Kind != PriceKind.Sale);
				AddChildContent(selectBuilder, 3, itemBuilder => itemBuilder.AddContent(0, type.Name));
				selectBuilder.CloseComponent();
			}
		});
		builder.CloseComponent();
	}

	/// <summary>
	/// The toolbar's add button is disabled while a row is being edited, which is tracked by
	/// CanAddRemoveAdditionalPaymentMethod.
	/// </summary>
	private void BuildAdditionalPaymentMethodsTab(RenderTreeBuilder builder)
	{
		AddCheckBox(builder, 0, "Włącz dodatkowe metody płatności", Model.AdditionalPaymentEnabled, value => Model.AdditionalPaymentEnabled = value);
		AddEditableTable<AdditionalPaymentMethodModel>(builder, 1, Model.AdditionalPaymentMethods,
			toolBarBuilder => AddNewItemToolBar(toolBarBuilder, NewItem, !Model.CanAddRemoveAdditionalPaymentMethod),
			colGroupBuilder => colGroupBuilder.AddMarkupContent(0, "<col><col style=\"width:100px;\"><col style=\"width:25px;\"><col style=\"width:25px;\">"),
			headerBuilder =>
			{
				AddHeaderCell(headerBuilder, 0, "Nazwa");
				AddHeaderCell(headerBuilder, 1, "Aktywna");
				AddHeaderCell(headerBuilder, 2, null);
			},
			AdditionalPaymentMethodRow,
			AdditionalPaymentMethodEditingRow,
			table => tableAdditionalPayments = table);
	}

	/// <summary>
	/// The read-only row still carries the name validation, so form validation also covers rows
	/// that are not being edited.
	/// </summary>
	private RenderFragment AdditionalPaymentMethodRow(AdditionalPaymentMethodModel context) => builder =>
	{
		AddCell(builder, 0, "Nazwa", cellBuilder =>
		{
			Expression<Func<string>> nameField = () => context.Name;
			cellBuilder.OpenComponent<MudTextField<string>>(0);
			cellBuilder.AddComponentParameter(1, "ReadOnly", true);
			cellBuilder.AddComponentParameter(2, "Value", context.Name);
			cellBuilder.AddComponentParameter(3, "For", nameField);
			cellBuilder.AddComponentParameter(4, "Validation", ValidatePaymentMethodName(context));
			cellBuilder.CloseComponent();
		});
		AddCell(builder, 1, "Aktywna", cellBuilder =>
		{
			cellBuilder.OpenComponent<MudCheckBox<bool>>(0);
			cellBuilder.AddComponentParameter(1, "ReadOnly", true);
			cellBuilder.AddComponentParameter(2, "Value", context.IsAvailable);
			cellBuilder.CloseComponent();
		});
		// Delete is disabled while any row in this table is being edited.
		AddCell(builder, 2, "Opcje", cellBuilder => AddDeleteButton(cellBuilder, () => DeleteItem(context), !Model.CanAddRemoveAdditionalPaymentMethod));
	};

	private RenderFragment AdditionalPaymentMethodEditingRow(AdditionalPaymentMethodModel context) => builder =>
	{
		AddCell(builder, 0, "Nazwa", cellBuilder =>
		{
			Expression<Func<string>> nameField = () => context.Name;
			cellBuilder.OpenComponent<MudTextField<string>>(0);
			cellBuilder.AddComponentParameter(1, "For", nameField);
			cellBuilder.AddComponentParameter(2, "Validation", ValidatePaymentMethodName(context));
			cellBuilder.AddComponentParameter(3, "Value", context.Name);
			cellBuilder.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<string>(this, value => context.Name = value));
			cellBuilder.CloseComponent();
		});
		AddCell(builder, 1, "Aktywna", cellBuilder =>
		{
			cellBuilder.OpenComponent<MudCheckBox<bool>>(0);
			cellBuilder.AddComponentParameter(1, "Value", context.IsAvailable);
			cellBuilder.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => context.IsAvailable = value));
			cellBuilder.CloseComponent();
		});
		// An empty cell fills the options column in editing mode.
		AddCell(builder, 2, null, null);
	};

	/// <summary>
	/// Validates only the row's "Name" property through the project's extension. The typed text is
	/// ignored because ValueChanged has already written it into the row.
	/// </summary>
	private Func<string, Task<IEnumerable<string>>> ValidatePaymentMethodName(AdditionalPaymentMethodModel paymentMethod)
		=> async _ => await AdditionalPaymentMethodModelValidator.ValidateValueAsync(paymentMethod, "Name");

	private void BuildGiftCardsTab(RenderTreeBuilder builder)
	{
		AddCheckBox(builder, 0, "Włącz płatności kartami podarunkowymi", Model.GiftCardEnabled, value => Model.GiftCardEnabled = value);
		AddEditableTable<GiftCardModel>(builder, 1, Model.GiftCards,
			toolBarBuilder => AddNewItemToolBar(toolBarBuilder, GiftCardNewItem, !Model.CanAddRemoveGiftCard),
			colGroupBuilder => colGroupBuilder.AddMarkupContent(0, "<col style=\"width:50%;\"><col style=\"width:50%;\">"),
			headerBuilder =>
			{
				AddHeaderCell(headerBuilder, 0, "Towar");
				AddHeaderCell(headerBuilder, 1, "Wartość");
			},
			GiftCardRow,
			GiftCardEditingRow,
			table => tableGiftCards = table);
	}

	private RenderFragment GiftCardRow(GiftCardModel context) => builder =>
	{
		AddCell(builder, 0, "Towar", cellBuilder => cellBuilder.AddContent(0, context.Product?.Name));
		// Formatted with the "n2" numeric format, giving two decimal places.
		AddCell(builder, 1, "Wartość", cellBuilder => cellBuilder.AddContent(0, context.Value.ToString("n2")));
		AddCell(builder, 2, "Opcje", cellBuilder => AddDeleteButton(cellBuilder, () => DeleteGiftCardItem(context), !Model.CanAddRemoveGiftCard));
	};

	/// <summary>
	/// The autocomplete searches on every keystroke, because of Immediate and a debounce of 0.
	/// MaxItems null lists every match. Empty text resets the selection, and the validation rejects
	/// an empty selection.
	/// </summary>
	private RenderFragment GiftCardEditingRow(GiftCardModel context) => builder =>
	{
		AddCell(builder, 0, "Towar", cellBuilder =>
		{
			cellBuilder.OpenComponent<MudAutocomplete<GiftCardProductOption>>(0);
			cellBuilder.AddComponentParameter(1, "Value", GetGiftCardProductOption(context.Product));
			cellBuilder.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<GiftCardProductOption>(this, option => SetGiftCardProduct(context, option)));
			cellBuilder.AddComponentParameter(3, "SearchFunc", new Func<string, Task<IEnumerable<GiftCardProductOption>>>(SearchGiftCardProducts));
			cellBuilder.AddComponentParameter(4, "ToStringFunc", new Func<GiftCardProductOption, string>(option => option?.ToString()));
			cellBuilder.AddComponentParameter(5, "Validation", new Func<GiftCardProductOption, Task<string>>(option => Task.FromResult(option != null ? null : "Wybierz towar")));
			cellBuilder.AddComponentParameter(6, "Placeholder", "Wybierz lub wyszukaj towar");
			cellBuilder.AddComponentParameter(7, "AnchorOrigin", Origin.BottomCenter);
			cellBuilder.AddComponentParameter(8, "MaxItems", null);
			cellBuilder.AddComponentParameter(9, "Immediate", true);
			cellBuilder.AddComponentParameter(10, "DebounceInterval", 0);
			cellBuilder.AddComponentParameter(11, "ResetValueOnEmptyText", true);
			cellBuilder.AddComponentParameter(12, "Clearable", true);
			cellBuilder.CloseComponent();
		});
		AddCell(builder, 1, "Wartość", cellBuilder =>
		{
			cellBuilder.OpenComponent<MudNumericField<decimal>>(0);
			// Min 0 lets the field reach 0, but the validation requires a value strictly above 0.
			cellBuilder.AddComponentParameter(1, "Validation", new Func<decimal, string>(value => value > 0 ? null : "Wartość musi być większa od 0"));
			cellBuilder.AddComponentParameter(2, "Style", "margin-top: 0px;");
			cellBuilder.AddComponentParameter(3, "Immediate", true);
			cellBuilder.AddComponentParameter(4, "Format", "F2");
			cellBuilder.AddComponentParameter(5, "Min", 0m);
			cellBuilder.AddComponentParameter(6, "Step", 1m);
			cellBuilder.AddComponentParameter(7, "Value", context.Value);
			cellBuilder.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => context.Value = value));
			cellBuilder.CloseComponent();
		});
	};

	/// <summary>
	/// Shared setup for both editable tables. Editing starts only from the edit button, and
	/// switching to another row is blocked while one is open. The preview, cancel and commit
	/// callbacks drive BackupItem, ResetItem and CommitItem. The reference capture hands the table
	/// back so NewItem can start editing a row.
	/// </summary>
	private void AddEditableTable<TItem>(RenderTreeBuilder builder, int sequence, IEnumerable<TItem> items, RenderFragment toolBarContent, RenderFragment colGroup, RenderFragment headerContent, RenderFragment<TItem> rowTemplate, RenderFragment<TItem> rowEditingTemplate, Action<MudTable<TItem>> captureTable)
	{
		builder.OpenRegion(sequence);
		builder.OpenComponent<MudTable<TItem>>(0);
		builder.AddComponentParameter(1, "Items", items);
		builder.AddComponentParameter(2, "ReadOnly", false);
		builder.AddComponentParameter(3, "Hover", true);
		builder.AddComponentParameter(4, "Dense", true);
		builder.AddComponentParameter(5, "CanCancelEdit", true);
		builder.AddComponentParameter(6, "CommitEditTooltip", "Zapisz zmiany");
		builder.AddComponentParameter(7, "CancelEditTooltip", "Anuluj edycję");
		builder.AddComponentParameter(8, "RowEditPreview", new Action<object>(BackupItem));
		builder.AddComponentParameter(9, "RowEditCancel", new Action<object>(ResetItem));
		builder.AddComponentParameter(10, "RowEditCommit", new Action<object>(CommitItem));
		builder.AddComponentParameter(11, "IsEditRowSwitchingBlocked", true);
		builder.AddComponentParameter(12, "ApplyButtonPosition", TableApplyButtonPosition.End);
		builder.AddComponentParameter(13, "EditButtonPosition", TableEditButtonPosition.End);
		builder.AddComponentParameter(14, "EditTrigger", TableEditTrigger.EditButton);
		builder.AddComponentParameter(15, "ToolBarContent", toolBarContent);
		builder.AddComponentParameter(16, "ColGroup", colGroup);
		builder.AddComponentParameter(17, "HeaderContent", headerContent);
		builder.AddComponentParameter(18, "RowTemplate", rowTemplate);
		builder.AddComponentParameter(19, "RowEditingTemplate", rowEditingTemplate);
		builder.AddComponentParameter(20, "PagerContent", new RenderFragment(AddTablePager));
		builder.AddComponentReferenceCapture(21, table => captureTable((MudTable<TItem>)table));
		builder.CloseComponent();
		builder.CloseRegion();
	}

	/// <summary>
	/// Adds the add button, disabled while a row is being edited, followed by a spacer.
	/// </summary>
	private void AddNewItemToolBar(RenderTreeBuilder builder, Func<Task> onClick, bool disabled)
	{
		builder.OpenComponent<MudButton>(0);
		builder.AddComponentParameter(1, "Color", Color.Primary);
		builder.AddComponentParameter(2, "Variant", Variant.Text);
		builder.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
		builder.AddComponentParameter(4, "Disabled", disabled);
		AddChildContent(builder, 5, contentBuilder => contentBuilder.AddContent(0, "Nowa"));
		builder.CloseComponent();

		builder.OpenComponent<MudSpacer>(6);
		builder.CloseComponent();
	}

	private void AddDeleteButton(RenderTreeBuilder builder, Action onClick, bool disabled)
	{
		builder.OpenComponent<MudIconButton>(0);
		builder.AddComponentParameter(1, "Variant", Variant.Text);
		builder.AddComponentParameter(2, "Color", Color.Primary);
		builder.AddComponentParameter(3, "Icon", Icons.Material.Filled.Delete);
		builder.AddComponentParameter(4, "Disabled", disabled);
		builder.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
		builder.CloseComponent();
	}

	/// <summary>
	/// The info format uses the pager's placeholders for the first item, last item and total count.
	/// </summary>
	private static void AddTablePager(RenderTreeBuilder builder)
	{
		builder.OpenComponent<MudTablePager>(0);
		builder.AddComponentParameter(1, "InfoFormat", "{first_item}-{last_item} z {all_items}");
		builder.AddComponentParameter(2, "RowsPerPageString", "Ilość wierszy:");
		builder.AddComponentParameter(3, "HorizontalAlignment", HorizontalAlignment.End);
		builder.CloseComponent();
	}

	/// <summary>
	/// A null text leaves the header cell empty, as used for the options column.
	/// </summary>
	private static void AddHeaderCell(RenderTreeBuilder builder, int sequence, string? text)
	{
		builder.OpenRegion(sequence);
		builder.OpenComponent<MudTh>(0);
		if (text != null)
		{
			AddChildContent(builder, 1, cellBuilder => cellBuilder.AddContent(0, text));
		}
		builder.CloseComponent();
		builder.CloseRegion();
	}

	/// <summary>
	/// A null label or null content is left out, which lets the payment-method editing row add an
	/// empty filler cell.
	/// </summary>
	private static void AddCell(RenderTreeBuilder builder, int sequence, string? dataLabel, RenderFragment? content)
	{
		builder.OpenRegion(sequence);
		builder.OpenComponent<MudTd>(0);
		if (dataLabel != null)
		{
			builder.AddComponentParameter(1, "DataLabel", dataLabel);
		}
		if (content != null)
		{
			AddChildContent(builder, 2, content);
		}
		builder.CloseComponent();
		builder.CloseRegion();
	}

	private void AddTextFieldItem(RenderTreeBuilder builder, int sequence, int xs, string label, Expression<Func<string>> field, string value, Action<string> setValue)
	{
		builder.OpenRegion(sequence);
		builder.OpenComponent<MudItem>(0);
		builder.AddComponentParameter(1, "xs", xs);
		AddChildContent(builder, 2, itemBuilder =>
		{
			itemBuilder.OpenComponent<MudTextField<string>>(0);
			itemBuilder.AddComponentParameter(1, "Label", label);
			itemBuilder.AddComponentParameter(2, "For", field);
			itemBuilder.AddComponentParameter(3, "Value", value);
			itemBuilder.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
			itemBuilder.CloseComponent();
		});
		builder.CloseComponent();
		builder.CloseRegion();
	}

	/// <summary>
	/// Wraps a checkbox in a full-width grid item so that each option sits on its own row.
	/// </summary>
	private void AddCheckBoxItem(RenderTreeBuilder builder, int sequence, string label, bool value, Action<bool> setValue)
	{
		builder.OpenRegion(sequence);
		builder.OpenComponent<MudItem>(0);
		builder.AddComponentParameter(1, "xs", 12);
		AddChildContent(builder, 2, itemBuilder => AddCheckBox(itemBuilder, 0, label, value, setValue));
		builder.CloseComponent();
		builder.CloseRegion();
	}

	/// <summary>
	/// The value is bound one way and written back through setValue, the same pattern the text
	/// fields use.
	/// </summary>
	private void AddCheckBox(RenderTreeBuilder builder, int sequence, string label, bool value, Action<bool> setValue)
	{
		builder.OpenRegion(sequence);
		builder.OpenComponent<MudCheckBox<bool>>(0);
		builder.AddComponentParameter(1, "Label", label);
		builder.AddComponentParameter(2, "Value", value);
		builder.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<bool>(this, setValue));
		builder.CloseComponent();
		builder.CloseRegion();
	}

	/// <summary>
	/// All child content in this component is passed as the ChildContent parameter of the open
	/// component.
	/// </summary>
	private static void AddChildContent(RenderTreeBuilder builder, int sequence, RenderFragment content)
		=> builder.AddComponentParameter(sequence, "ChildContent", content);

	/// <summary>
	/// Wraps a product so the autocomplete compares options by product Id. New wrappers are created
	/// on every search and render, so comparing by reference would never match the selected value.
	/// GetHashCode returns the same Id, which keeps it consistent with Equals.
	/// </summary>
	protected sealed class GiftCardProductOption : IEquatable<GiftCardProductOption>
	{
		public GiftCardProductOption(RetrieveProductsQueryResponse.Product product)
		{
			Product = product;
		}

		public RetrieveProductsQueryResponse.Product Product { get; }

		/// <summary>
		/// A null argument makes the left side null, so the comparison with the Id is false.
		/// </summary>
		public bool Equals(GiftCardProductOption other)
			=> other?.Product.Id == Product.Id;

		public override bool Equals(object? obj)
			=> Equals(obj as GiftCardProductOption);

		public override int GetHashCode()
			=> Product.Id;

		/// <summary>
		/// Example: code "A1" and name "Card" give "A1 - Card". A blank code gives the name alone.
		/// </summary>
		public override string ToString()
			=> string.IsNullOrWhiteSpace(Product.Code) ? Product.Name : $"{Product.Code} - {Product.Name}";
	}
}
