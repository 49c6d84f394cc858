/*
 * Runs the point-of-sale screen. It wires scanner, navigation, connection and payment events to a
 * MainLayoutViewModel taken from the service provider, and turns button clicks into the steps of a
 * sale. The cash or additional-method, card-terminal, gift-card and combined payment paths share
 * the same checks: the value cap, an optional switch to invoice, the VAT NP rule, the stock
 * warning, the invoice-print question and the loyalty-card prompt. Each path then prepares the
 * payment on the view model and finishes through FinalizeDocument for receipts or
 * FinalizeInvoiceDocument for invoices. ApplicationState.CanAddProductFromScannedBarCode is the
 * shared switch that blocks scanned barcodes while a payment flow runs. Each payment flow clears
 * it and restores it from the selected page in a finally block.
 */
using AutoMapper;
using zaltelin.Fiscalization.Abstractions.Enums;
using zaltelin.Fiscalization.Abstractions.Models;
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using MudBlazor;
using Lorvomex.Detal.Common.Application;
using Lorvomex.Detal.Common.Application.Helpers;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.Application.Models;
using Lorvomex.Detal.Common.Application.WellKnown;
using Lorvomex.Detal.Common.Business.Data;
using Lorvomex.Detal.Common.Business.Receipt;
using Lorvomex.Detal.Common.Infrastructure.Services;
using Lorvomex.Detal.Common.UI.Components;
using Lorvomex.Detal.Common.UI.Components.Dialogs;
using Lorvomex.Detal.Common.UI.Components.Drawer;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Common.UI.Models;
using Lorvomex.Detal.Common.UI.Pages;
using Lorvomex.Detal.Common.UI.Pages.SubPages;
using Lorvomex.Detal.Common.UI.Services;
using Lorvomex.Detal.Common.UI.ViewModels;
using Lorvomex.Detal.Server.Application.Features.Contractors.Queries;
using Lorvomex.Detal.Server.Application.Features.GiftCards.Commands;
using Lorvomex.Detal.Server.Application.Features.GiftCards.Queries;
using Lorvomex.Detal.Server.Application.Features.Products.Queries;
using Lorvomex.Detal.Server.Application.Features.Sales.Responses;
using Lorvomex.Detal.Server.Application.Features.WarehouseDocuments.Commands;
using Lorvomex.Detal.Server.Shared.Utilty;
using Lorvomex.Detal.Server.Shared.WellKnown;
using Lorvomex.Detal.Server.Shared.Wrappers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lorvomex.Detal.Client.Auth;
using Lorvomex.Detal.Common.UI.Services;
using zaltelin.Payments.eService.Exceptions;
using System.ComponentModel;
using static Lorvomex.Detal.Common.Application.Models.POSSettingsModel;
using static Lorvomex.Detal.Server.Shared.WellKnown.AppEnums;
using static Lorvomex.Detal.Server.Shared.WellKnown.LorvomexEnums;
using Lorvomex.Detal.Server.Application.Features;
using ChangeToInvoiceAnswer = Lorvomex.Detal.Common.Application.WellKnown.ChangeToInvoiceQuestion;

namespace Lorvomex.Detal.Common.UI.Layouts;

[Route("/MainPage")]
public partial class MainLayout : ComponentBase, IDisposable
{
	/// <summary>
	/// Maps contractor query results, and the view model's current contractor, to
	/// ContractorViewModel instances.
	/// </summary>
	[Inject]
	private IMapper Mapper { get; set; }

	[Inject]
	protected ILogger<MainLayout> Logger { get; set; }

	[Inject]
	IReceiptQueueService ReceiptQueue { get; set; }

	[Inject]
	IOSKService OSKService { get; set; }

	[Inject]
	IApplicationState ApplicationState { get; set; }

	[Inject]
	IApplicationLifecycleService ApplicationLifecycleService { get; set; }

	[Inject]
	INavigationService NavigationService { get; set; }

	[Inject]
	IWaiterService WaiterService { get; set; }

	[Inject]
	IJSRuntime JS { get; set; }

	[Inject]
	IDialogMessageService DialogMessageService { get; set; }

	[Inject]
	IMediator Mediator { get; set; }

	[Inject]
	IPaymentService PaymentService { get; set; }

	/// <summary>
	/// Used only to resolve the MainLayoutViewModel during initialization, so the view model's
	/// lifetime follows its registration.
	/// </summary>
	[Inject]
	IServiceProvider ServiceProvider { get; set; }

	[Inject]
	IFiscalPrinterService FiscalPrinterService { get; set; }

	[Inject]
	IConnectionsInfo ConnectionsInfo { get; set; }

	[Inject]
	ICurrentCompanyService CurrentCompanyService { get; set; }

	[Inject]
	IAdditionalPaymentPicker AdditionalPaymentPicker { get; set; }

	[Inject]
	ICurrentUserPermission CurrentUserPermission { get; set; }

	/// <summary>
	/// Raises NewBarcodeScanned, which AddNewProduct handles from initialization until Dispose.
	/// </summary>
	[Inject]
	IBarcodeScannerService BarcodeScanner { get; set; }

	[Inject]
	IWebApplicationStyleSupplier StyleSupplier { get; set; }

	/// <summary>
	/// Supplies the split of the total for combined payments and raises CardPaymentRealized, which
	/// is routed to PrintCardConfirmation.
	/// </summary>
	[Inject]
	ICombinedPaymentService CombinedPaymentService { get; set; }

	/// <summary>
	/// Returns a scanned client or gift card number; a null result is treated as the user backing
	/// out.
	/// </summary>
	[Inject]
	ICardScannerDialogService CardScannerDialogService { get; set; }

	[Inject]
	IWorkstationConfigurationService WorkstationConfigurationService { get; set; }

	/// <summary>
	/// Stays true until the inner initialization block ends, whether that block succeeded or threw.
	/// </summary>
	private bool isLoading = true;
	private bool isNipWindowOpen;
	/// <summary>
	/// Set once by Dispose; both refresh handlers check it so that events arriving later do not
	/// re-render a disposed component.
	/// </summary>
	private bool isDisposed;
	/// <summary>
	/// The comparison is strict, so 99,999,999.99 passes and exactly 100,000,000.00 fails;
	/// ValidateBeforeFinalize blocks every payment flow on false.
	/// </summary>
	private bool isValidValueGross => ViewModel.ValueGross < 100_000_000M; //jeżeli wartość ViewMondel jest mniejsze niż 100 milionów
	/// <summary>
	/// Starts as Sell, is replaced by navigation events, and is the only input to
	/// CanAddProductFromScannedBarCode.
	/// </summary>
	public ApplicationPage SelectedPage { get; set; }
	/// <summary>
	/// Parameters of the last navigation event, replaced together with SelectedPage.
	/// </summary>
	public Dictionary<string, object> Parameters { get; set; }
	public MainLayoutViewModel ViewModel { get; set; }
	/// <summary>
	/// Holds the most recent card-payment failure dialog so that CheckPaymentStatus can close it
	/// once the terminal reports success.
	/// </summary>
	public MudBlazor.IDialogReference DialogReference { get; private set; }

	/// <summary>
	/// Refreshed after each page change, and only when it has been assigned.
	/// </summary>
	TopBarMenu topBarMenu;

	/// <summary>
	/// Sets everything up in a fixed order: the navigation callback, cached permissions, event
	/// subscriptions, then the view model state. Any exception is logged rather than rethrown, so
	/// the page still renders.
	/// </summary>
	protected override async Task OnInitializedAsync()
	{
		try
		{
			try
			{
				// Registered first so that page changes reach SelectedPageChanged even if a later
				// step throws.
				NavigationService.SelectedPageChanged = EventCallback.Factory.Create<NavigationPageModel>(this, SelectedPageChanged);

				isLoading = true;

				SelectedPage = ApplicationPage.Sell;

				// Permissions are read once here and cached in fields; a permission change during
				// the session is not seen until the layout is created again.
				canCancelSale = await CurrentUserPermission.HasAccessAsync(Permission.SaleCancelation);
				// When this is false, MarkPaymentAsCompleted asks for an authorising user through
				// UpgradeUserDialog instead of refusing.
				canMarkPaymentAsCompleted = await CurrentUserPermission.HasAccessAsync(Permission.MarkPaymentAsCompleted);
				// The ORed awaits short-circuit: as soon as one permission is granted, the
				// remaining checks are not awaited.
				canOpenCardIndex = await CurrentUserPermission.HasAccessAsync(Permission.GiftCardCardIndexAccess) ||
								   await CurrentUserPermission.HasAccessAsync(Permission.ProductCardIndexAccess) ||
								   await CurrentUserPermission.HasAccessAsync(Permission.ContractorCardIndexAccessAccess);
				ApplicationState.CanAddProductFromScannedBarCode = CanAddProductFromScannedBarCode();

				// Yields to the renderer once before the view model is created and the
				// subscriptions are made.
				await Task.Delay(1);

				BarcodeScanner.NewBarcodeScanned += AddNewProduct;

				// The view model has to exist before its events are subscribed and before
				// PrepareViewModel runs; Dispose later unsubscribes the same handlers.
				ViewModel = ServiceProvider.GetService<MainLayoutViewModel>();
				ViewModel.ViewModelStateChanged += RefreshMainPage;

				CombinedPaymentService.CardPaymentRealized += PrintCardConfirmation;
				ViewModel.PositionAddedOrQuantityChanged += ViewModel_PositionAddedOrQuantityChanged;

				// Resets the view model to an empty sale; the same call ends every finished or
				// cancelled sale.
				await PrepareViewModel();
				ConnectionsInfo.OnStateChanged += RefreshMainPageAsync;
			}
			finally
			{
				// Runs even when setup throws, so the loading state never sticks.
				isLoading = false;
			}

			// Checked after loading is cleared, so the configuration warning appears over the
			// rendered page. If initialization threw before ViewModel was assigned, the outer
			// catch logs it.
			if (ViewModel.IsBadCompany)
			{
				await DialogMessageService.Message("Konfiguracja firmy nie została dokończona. Aplikacja może działać nieprawidłowo. Skontaktuj się z administratorem.");
			}
		}
		catch (Exception ex)
		{
			Logger.LogError(ex, "Błąd podczas inicjalizacji głónego widoku");
		}
	}

	/// <summary>
	/// Exposed to JavaScript and used as the view model's state-changed handler. Re-renders only
	/// while the component is alive and the application lifecycle service reports it as active.
	/// </summary>
	[JSInvokable]
	public void RefreshMainPage()
	{
		if (!isDisposed && ApplicationLifecycleService.IsActive)
		{
			StateHasChanged();
		}
	}

    /// <summary>
    /// Same checks as RefreshMainPage, but routed through InvokeAsync so that StateHasChanged runs
    /// on the renderer's context when the connection event is raised elsewhere. The task is
    /// discarded on purpose.
    /// </summary>
    public void RefreshMainPageAsync()
    {
		_ = InvokeAsync(() =>
		{
			if (!isDisposed && ApplicationLifecycleService.IsActive)
			{
				StateHasChanged();
			}
		});
    }

    /// <summary>
    /// Barcode adding is blocked while the verification dialog is open and restored in the finally
    /// block. The printer's drawer opens only if verification was not required or the dialog was
    /// not cancelled.
    /// </summary>
    async Task OpenDrawer()
	{
		ApplicationState.CanAddProductFromScannedBarCode = false;

		try
		{
			if (CurrentCompanyService.RequireVerificationBeforeOpenDrawer)
			{
				// A cancelled verification returns from inside the try, so the finally still
				// restores scanning before the method leaves.
				if ((await DialogMessageService.ShowNotification<UpgradeUserDialog>(null, null,
				new DialogOptions { BackdropClick = false, NoHeader = true }).Result).Canceled) return;
			}
		}
		finally
		{
			ApplicationState.CanAddProductFromScannedBarCode = CanAddProductFromScannedBarCode();
		}

		await FiscalPrinterService.OpenDrawer();
	}

	/// <summary>
	/// Handles every scanned barcode. Scans are ignored unless the scan flag allows them, which
	/// happens only on the Sell page and outside running flows.
	/// </summary>
	async Task AddNewProduct(string code)
	{
		if (!ApplicationState.CanAddProductFromScannedBarCode)
		{
			return;
		}

		// A code that EanCode recognises as a special EAN type is split into two substrings and
		// added through the typed overload. Any other code is added as a plain product code with
		// quantity 1.
		EANCodeType type = EanCode.GetEanCodeType(code);
		if (type != EANCodeType.Unknown)
		{
			// Clears the newly-added highlight on every row and lets one render happen before the
			// new position is added, so only the new row ends up marked.
			ViewModel.Positions.ForEach(x => x.NewlyAdded = false);

			StateHasChanged();

			await Task.Delay(1);

			// Range slices are end-exclusive. For a 13-character code "ABCDEFGHIJKLM", code[2..6]
			// gives "CDEF" and code[7..12] gives "HIJKL". A code shorter than 12 characters would
			// throw here.
			await ViewModel.AddNewProduct(code[2..6], code[7..12], type);
		}
		else
		{
			var positions = ViewModel.Positions;

			positions.ForEach(x => x.NewlyAdded = false);

			StateHasChanged();

			await Task.Delay(1);

			await ViewModel.AddNewProduct(code, 1);
		}
	}


	/// <summary>
	/// Confirmation comes before the null check, so a null element still shows the question, with a
	/// null detail line, and then changes nothing.
	/// </summary>
	async Task RemovePosition(SaleDocumentPositionViewModel element)
	{
		ViewModel.Positions.ForEach(x => x.NewlyAdded = false);

		if ((await DialogMessageService.ShowQuestionDialog(CustomizableDialogType.Warning, "Czy chcesz usunąć poniższą pozycję z paragonu?", "Usunięcie pozycji", "Usuń", "Anuluj", element?.ProductName)).Canceled) return;

		if (element != null)
		{
			ViewModel.RemovePosition(element);
		}
	}

	/// <summary>
	/// Opens the full-screen document discount dialog, seeded with each position's gross value,
	/// quantity and VAT code. The contractor discount is passed only when the company settings
	/// include it.
	/// </summary>
	public async Task ButtonAddDiscountToDocument_Clicked()
	{
		try
		{
			int? selectedContractorDiscount = CurrentCompanyService.IncludeContractorDiscountPercentage ? ViewModel.ContractorDiscount : null;

			DialogResult result = await DialogMessageService.ShowNotification<AddDiscountToDocument>(null,
				new DialogParameters()
                    {
					{ nameof(AddDiscountToDocument.Values), ViewModel.Positions
						.Select(x => new AddDiscountToDocument.PositionModel(x.ValueGross, x.Quantity, x.VatRateCode)) },
					{ nameof(AddDiscountToDocument.ContractorDiscount), selectedContractorDiscount },
					},
				new DialogOptions
				{
					BackdropClick = false,
					NoHeader = true,
					FullScreen = true
				}).Result;
			if (result.Canceled)
			{
				return;
			}

			// A result that is not an int, or is null, leaves the positions untouched.
			var discountPercentage = result.Data as int?;
			if (!discountPercentage.HasValue)
			{
				return;
			}

			// Applies the same percentage to every existing position. A value of 0 clears the
			// Discount flag but still writes 0 as the percentage. For example, 15 sets Discount
			// true and DiscountValuePercent 15 on each row.
			foreach (var position in ViewModel.Positions)
			{
				position.Discount = discountPercentage.Value > 0;
				position.DiscountValuePercent = discountPercentage.Value;
			}

			// Also stored as the default for positions added later.
			ViewModel.NewPositionDiscount = discountPercentage.Value;

			StateHasChanged();
		}
		catch (Exception ex)
		{
			await DialogMessageService.Message($"Wystąpił nieoczekiwany błąd: {ex.Message}");
		}
	}

	public async Task ButtonAddClientCard_Clicked()
	{
		await AddClientCardFromScannerAsync("Dodaj kartę");
	}

	/// <summary>
	/// Re-entrancy guard: a second request while the scanner dialog is open returns false at once
	/// instead of opening another dialog.
	/// </summary>
	bool waitingForClientCardScanned;

	/// <summary>
	/// Asks for a client card and attaches it to the sale. It returns true when the card, or its
	/// contractor, was attached. It returns false on a cancelled scan, a repeated call or an
	/// unexpected query error; the unexpected error also gets a dialog titled with errorTitle.
	/// </summary>
	private async Task<bool> AddClientCardFromScannerAsync(string errorTitle)
	{
		if (waitingForClientCardScanned)
		{
			return false;
		}

		string cardNumber;
		try
		{
			waitingForClientCardScanned = true;
			cardNumber = await CardScannerDialogService.GetClientCardNumberAsync();
			if (cardNumber == null)
			{
				return false;
			}
		}
		finally
		{
			// Cleared in the finally so that a cancelled or failed scan does not block later
			// scans.
			waitingForClientCardScanned = false;
		}

		var result = await Mediator.Send(new RetrieveContractorByClientCardQuery(cardNumber));

		if (result.IsSuccess)
		{
			// When a contractor or an identifier is already on the sale and the card belongs to a
			// different contractor code, the user chooses. Answering No keeps the current
			// contractor and records only the card number. Answering Yes, or matching codes, falls
			// through and replaces the contractor.
			if (ViewModel.Contractor != null || !string.IsNullOrEmpty(ViewModel.ContractorIdentifier))
			{
				if (ViewModel.Contractor?.Code != result.Data.Code && (await DialogMessageService
						.ShowQuestionDialog(CustomizableDialogType.Information,
							"Zeskanowana karta należy do innego kontrahenta niż obecnie dodany do sprzedaży. ",
							"Zmiana kontrahenta",
							"Tak", "Nie",
							$" Czy chcesz zmienić kontrahenta na: {result.Data.Code}?")).Canceled)
				{
					ViewModel.AddClientCard(cardNumber);

					return true;
				}
			}

			// Reached either when nothing was set yet or after the user agreed to switch.
			ViewModel.AddContractorToSale(Mapper.Map<ContractorViewModel>(result.Data));
			StateHasChanged();

			return true;
		}
		else
		{
			// A card with no contractor is still valid: the number is stored on the sale and
			// counts as success.
			if (result.ErrorCode == ErrorCode.CONTRACTOR_OBJECT_NOT_FOUND)
			{
				ViewModel.AddClientCard(cardNumber);

				return true;
			}
		}

		await DialogMessageService.Error("Wystąpił nieoczekiwany błąd! Spróbuj ponownie.", errorTitle);
		return false;
	}


	/// <summary>
	/// Both flags are cached at initialization. When false, the related action asks for an
	/// authorising user rather than being refused.
	/// </summary>
	bool canCancelSale;
	bool canMarkPaymentAsCompleted;

	/// <summary>
	/// Clears the whole receipt by resetting the view model. Without the cancel permission, an
	/// authorising user must confirm through UpgradeUserDialog first, and then the removal question
	/// must be accepted.
	/// </summary>
	public async Task ButtonCanelSale_Clicked()
	{
		ApplicationState.CanAddProductFromScannedBarCode = false;

		try
		{
			if (!canCancelSale)
			{
				if ((await DialogMessageService.ShowNotification<UpgradeUserDialog>(null, new DialogParameters() { { nameof(UpgradeUserDialog.Permission), Permission.SaleCancelation } }, new DialogOptions { BackdropClick = false, NoHeader = true }).Result).Canceled) return;
			}

			if ((await DialogMessageService.ShowQuestionDialog(CustomizableDialogType.Warning, "Czy chcesz usunąć wszystkie pozycje z paragonu?", "Usunięcie pozycji", "Usuń", "Anuluj")).Canceled) return;

			await PrepareViewModel();
		}
		finally
		{
			ApplicationState.CanAddProductFromScannedBarCode = CanAddProductFromScannedBarCode();
		}
	}

	/// <summary>
	/// Cached at initialization: true when any one of the three card-index permissions is granted.
	/// </summary>
	bool canOpenCardIndex;
	/// <summary>
	/// With exactly one configured additional method, it is used without asking. Otherwise the
	/// picker decides, and a null pick abandons the payment.
	/// </summary>
	public async Task AdditionalPaymentClicked()
	{
		if (CurrentCompanyService.AdditionalPaymentMethods.Count == 1)
		{
			await CashPayment(PaymentType.Additional, CurrentCompanyService.AdditionalPaymentMethods.First());
			return;
		}

		var additionalPaimentMethod = await AdditionalPaymentPicker.PickAdditionalPayment();
		if (additionalPaimentMethod == null) return;

		await CashPayment(PaymentType.Additional, additionalPaimentMethod);
	}

	/// <summary>
	/// Handles cash and additional-method payments. The steps run in order: stock warning, value
	/// and invoice checks, VAT NP rule, print question, workstation check for additional methods,
	/// loyalty card, amount dialog, then finalization. Returning early at any step leaves the sale
	/// unchanged.
	/// </summary>
	public async Task CashPayment(PaymentType paymentType,
								  AdditionalPaymentMethod additionalPaymentMethod = null)
	{
		ApplicationState.CanAddProductFromScannedBarCode = false;

		try
		{
			if (paymentType == PaymentType.Additional && additionalPaymentMethod == null)
			{
				await DialogMessageService.Message("Nie wybrano dodatkowej metody płatności.");
				return;
			}

			// Only warns; the sale continues whatever the stock dialog shows.
			await ValidateProductStock();

			if (!await ValidateBeforeFinalize())
				return;

			// When every position is VAT NP and the company setting is anything but Ignore, the
			// sale cannot be fiscalised, so it stops here.
			if (!ViewModel.HasFiscalPositions && CurrentCompanyService.VatNpSettings != NonVatPositionSettings.Ignore)
			{
				await DialogMessageService.Message("Wszystkie pozycje na liście posiadają stawkę VAT NP. Nie można dokończyć sprzedaży.");
				return;
			}

			// Receipts always count as printable. For invoices the view model asks, and a null
			// answer means the user cancelled the whole payment.
			bool? shouldPrintInvoice = (ViewModel.DocumentType == enumDocumentType.Invoice)
								? await ViewModel.AskWhetherToPrintInvoiceAsync()
								: true;

			if (shouldPrintInvoice == null)
			{
				return;
			}

			// The configuration check runs only for additional methods; cash skips it.
			bool isValid = paymentType != PaymentType.Additional
				|| await WorkstationConfigurationService.VerifyAdditionalPaymentConfiguration(
					additionalPaymentMethod.Id);
			if (!isValid)
			{
				return;
			}

			if (!await EnsureClientCardScannedIfRequiredAsync())
				return;

			var result = await DialogMessageService.ShowNotification<CashPayment>(null,
			new DialogParameters
			{
					{
						nameof(Components.Dialogs.CashPayment.ToPay), ViewModel.ValueGross},
						{ nameof(Components.Dialogs.CashPayment.PaymentType), paymentType
		},
				{ nameof(Components.Dialogs.CashPayment.AdditionalPaymentMethod), additionalPaymentMethod
		}
			},
			new DialogOptions
			{
				BackdropClick = false,
				NoHeader = true,
				FullScreen = true
			}).Result;

			if (result.Canceled)
				return;

			if (paymentType == PaymentType.Cash)
			{
				// The amount the dialog returns is used only for cash on a receipt; cash on an
				// invoice passes 0.
				ViewModel.DomainPrepareCashPayment(ViewModel.DocumentType == enumDocumentType.Receipt
					? (decimal)result.Data
					: 0M);
			}
			else
			{
				ViewModel.DomainPrepareAdditionalPayment(additionalPaymentMethod.Id);
			}

			if (ViewModel.DocumentType == enumDocumentType.Receipt)
			{
				await FinalizeDocument();
				return;
			}

			// shouldPrintInvoice cannot be null here because null returned earlier.
			await FinalizeInvoiceDocument(shouldPrintInvoice.Value);
		}
		finally
		{
			ApplicationState.CanAddProductFromScannedBarCode = CanAddProductFromScannedBarCode();
		}
	}
	/// <summary>
	/// Card-terminal payment. After the shared checks, it asks for confirmation or a payment
	/// option, sends the amount to the terminal and either finalizes the sale or shows a failure
	/// dialog with retry, mark-as-completed and, for some terminals, status-check actions.
	/// </summary>
	public async Task CardPayment()
	{
		ApplicationState.CanAddProductFromScannedBarCode = false;

        try
		{
			await ValidateProductStock();

			if (!await ValidateBeforeFinalize())
				return;

			if (!ViewModel.HasFiscalPositions && CurrentCompanyService.VatNpSettings != NonVatPositionSettings.Ignore)
			{
				await DialogMessageService.Message("Wszystkie pozycje na liście posiadają stawkę VAT NP. Nie można dokończyć sprzedaży.");
				return;
			}

			bool? shouldPrintInvoice = (ViewModel.DocumentType == enumDocumentType.Invoice)
								? await ViewModel.AskWhetherToPrintInvoiceAsync()
								: true;

			if (shouldPrintInvoice == null)
			{
				return;
			}

			if (!await EnsureClientCardScannedIfRequiredAsync())
				return;

			bool isBlikPayment = false;

			// On this terminal model the user picks the payment option in a dialog; choosing Blik
			// sets the flag passed to the terminal. Other models get only a yes/no confirmation of
			// the amount.
			if (PaymentService.TerminalModel == TerminalModelType.Montis)
			{
				var result = await DialogMessageService
					.ShowNotification<SelectCardPaymentOptionDialog>(null,
					new DialogParameters
					{
					{ nameof(SelectCardPaymentOptionDialog.ValueGross), ViewModel.ValueGross }
					},
					new DialogOptions
					{
						MaxWidth = MaxWidth.Medium,
						NoHeader = true
					}).Result;

				if (result.Canceled) return;

				isBlikPayment = (PaymentOption)result.Data == PaymentOption.Blik;
			}
			else
			{
				var result = await DialogMessageService.ShowQuestionDialog(CustomizableDialogType.Information,
					$"Czy chcesz wysłać płatność na kwotę {ViewModel.ValueGross} do terminala?",
					"Potwierdź wysłanie płatności", "Tak", "Nie");

				await Task.Delay(10);

				if (result.Canceled) return;
			}

			// Local function so the failure dialog can call it again as its retry action. It
			// reuses the captured isBlikPayment and shouldPrintInvoice values.
			async Task RealiseAndHandleCardPayment()
			{
				var paymentResult = await RealiseCardPayment(isBlikPayment);

				await Task.Delay(10);

				if (paymentResult != null)
				{
					// A successful payment prints the terminal confirmation, when one applies,
					// before the document is finalized.
					if (paymentResult.Succedeed)
					{
						ViewModel.DomainPrepareCardPayment();

						await PrintCardConfirmation(paymentResult.TerminalData);

						if (ViewModel.DocumentType == enumDocumentType.Receipt)
						{
							await FinalizeDocument();
						}
						else
						{
							await FinalizeInvoiceDocument(shouldPrintInvoice.Value);
						}
					}
					else
					{
						string messageHeader = null;
						string errorMessage = null;
						string failedMessage = null;
						// Stays default, so no status-check action is wired, unless the condition
						// below assigns it.
						EventCallback<MouseEventArgs> checkPaymentStatusCallback = default;

						// Maps the failure kind to a heading and hint. Exceptions that
						// RealiseCardPayment turns into results come back as Declined or
						// TerminalIsBusy.
						if (paymentResult.FailedType == PaymentFailedType.Declined)
						{
							messageHeader = "Transakcja odrzucona";
							errorMessage = "Płatność kartą nie powiodła się";
						}
						else if (paymentResult.FailedType == PaymentFailedType.Cancelled)
						{
							messageHeader = "Transakcja anulowana";
							errorMessage = "Sprawdź status transakcji na terminalu";
						}
						else if (paymentResult.FailedType == PaymentFailedType.Timeout)
						{
							messageHeader = "Minął czas oczekiwania na odpowiedź";
							errorMessage = "Sprawdź status transakcji na terminalu";
						}
						else if (paymentResult.FailedType == PaymentFailedType.TerminalIsBusy)
						{
							messageHeader = "Terminal zajęty";
							errorMessage = "Anuluj wszystkie transakcje na terminalu i spróbuj ponownie";
						}
						else
						{
							messageHeader = "Wystąpił nieznany błąd";
							errorMessage = "Sprawdź status transakcji na terminalu";
						}

						// The status check is offered only on the three listed terminal models and
						// never for Declined, because the other kinds leave the transaction's
						// outcome to be checked on the terminal.
						if ((PaymentService.TerminalModel == TerminalModelType.Verifone || PaymentService.TerminalModel == TerminalModelType.Montis || PaymentService.TerminalModel == TerminalModelType.Castles)
							&& paymentResult.FailedType != PaymentFailedType.Declined)
						{
							failedMessage = "Sprawdź status płatności";
							checkPaymentStatusCallback = EventCallback.Factory.Create<MouseEventArgs>(this, () => CheckPaymentStatus(shouldPrintInvoice.Value));
						}

						await PrintCardConfirmation(paymentResult.TerminalData);

						// Shown without awaiting its result and stored in DialogReference. The
						// outer finally therefore hides the waiter and restores scanning while
						// this dialog is still open, and its buttons act later through the
						// callbacks.
						DialogReference = DialogMessageService.ShowNotification<CardPaymentDeclinedDialog>(null,
							new DialogParameters
							{
							{nameof(CardPaymentDeclinedDialog.Title), "Płatność kartą"},
							{nameof(CardPaymentDeclinedDialog.Messsage), messageHeader},
							{nameof(CardPaymentDeclinedDialog.Description), errorMessage},
							{nameof(CardPaymentDeclinedDialog.RetryText), "Ponów płatność"},
							{nameof(CardPaymentDeclinedDialog.AcceptPaymentText), "Oznacz płatność jako zakończona" },
							{nameof(CardPaymentDeclinedDialog.PaymentStatusText), failedMessage },
							{nameof(CardPaymentDeclinedDialog.CancelText), "Zmień metodę płatności"},
								{nameof(CardPaymentDeclinedDialog.OnRetry), EventCallback.Factory.Create<MouseEventArgs>(this, RealiseAndHandleCardPayment)},
								{nameof(CardPaymentDeclinedDialog.OnAcceptPayment), EventCallback.Factory.Create<MouseEventArgs>(this, () => MarkPaymentAsCompleted(shouldPrintInvoice.Value))},
								{nameof(CardPaymentDeclinedDialog.OnCheckPaymentStatus), checkPaymentStatusCallback}

							},
							new DialogOptions
							{
								BackdropClick = false,
								NoHeader = true
							});
					}
				}
			}

			await RealiseAndHandleCardPayment();
		}
		catch (Exception ex)
		{
			// Any exception from the checks or from the payment handling ends in one generic
			// message; the finally still hides the waiter.
			await DialogMessageService.Message($"Wystąpił nieoczekiwany błąd: {ex.Message}");
		}
		finally
		{
			WaiterService.HideWaiter();
			ApplicationState.CanAddProductFromScannedBarCode = CanAddProductFromScannedBarCode();
		}
	}

	/// <summary>
	/// Re-entrancy guard for the gift-card scanner dialog, independent of the client-card guard.
	/// </summary>
	bool waitingForGiftCardScanned;

	/// <summary>
	/// Pays the full total from one gift card. It reads the balance, books a transaction for the
	/// whole amount, finalizes, and deletes that transaction again when finalization fails.
	/// </summary>
	public async Task GiftCardPayment()
	{
		if (waitingForGiftCardScanned)
			return;

		// Workstation configuration and the stock warning run before scanning is blocked, so
		// neither is covered by the finally below.
		var workstationConfigurationValid = await WorkstationConfigurationService.VerifyGiftCardConfiguration();
		if (!workstationConfigurationValid)
			return;

		await ValidateProductStock();

		ApplicationState.CanAddProductFromScannedBarCode = false;

		try
		{
			if (!await ValidateBeforeFinalize())
				return;

			if (!ViewModel.HasFiscalPositions && CurrentCompanyService.VatNpSettings != NonVatPositionSettings.Ignore)
			{
				await DialogMessageService.Message("Wszystkie pozycje na liście posiadają stawkę VAT NP. Nie można dokończyć sprzedaży.");
				return;
			}

			bool? shouldPrintInvoice = (ViewModel.DocumentType == enumDocumentType.Invoice)
								? await ViewModel.AskWhetherToPrintInvoiceAsync()
								: true;

			if (shouldPrintInvoice == null)
			{
				return;
			}

			if (!await EnsureClientCardScannedIfRequiredAsync())
				return;

			string cardNumber;
			try
			{
				waitingForGiftCardScanned = true;
				cardNumber = await CardScannerDialogService.GetGiftCardNumberAsync();
				if (cardNumber == null)
				{
					return;
				}
			}
			finally
			{
				waitingForGiftCardScanned = false;
			}

			var requestResult = await Mediator.Send(new RetrieveGiftCardBalanceQuery(cardNumber));
			if (!requestResult.IsSuccess)
			{
				// ErrorCode 404 gets a card-specific message; every other failure code gets a
				// generic one.
				string errorMessage = requestResult.ErrorCode switch
				{
					404 => $"Nie odnaleziono zeskanowanej karty podarunkowej o numerze {cardNumber}",
					_ => $"Wystąpił nieoczekiwany błąd podczas pobierania salda karty podarunkowej."
				};
				await DialogMessageService.Error(errorMessage);
				return;
			}

			// Checked on the client before any transaction is booked. For example, a balance of
			// 50.00 against a total of 60.00 stops here.
			if (requestResult.Data.CardBalance < ViewModel.ValueGross)
			{
				await DialogMessageService.Error(
					$"Kwota na karcie {requestResult.Data.CardBalance:n2} PLN nie pozwala na zapłatę w wysokości {ViewModel.ValueGross:n2} PLN");
				return;
			}

			// Books the charge for the whole gross value. The API can still refuse with
			// insufficient balance if the balance changed after it was read.
			var requestResult2 =
				await Mediator.Send(new
					AddGiftCardTransactionCommand(requestResult.Data.GiftCardRelease, ViewModel.ValueGross));

			if (!requestResult2.IsSuccess)
			{
				string errorMessage = requestResult2.ErrorCode switch
				{
					404 => $"Nie odnaleziono wydania zeskanowanej karty podarunkowej o numerze {cardNumber}",
					ErrorCode.GIFT_CARD_INSUFFICIENT_BALANCE =>
						$"[API] Kwota na karcie {requestResult.Data.CardBalance:n2} PLN nie pozwala na zapłatę w wysokości {ViewModel.ValueGross:n2} PLN",
					_ => $"Wystąpił nieoczekiwany błąd podczas płatności kartą podarunkową.",
				};
				await DialogMessageService.Error(errorMessage);
				return;
			}

			ViewModel.DomainPrepareGiftCardPayment(requestResult.Data.GiftCardRelease);

			bool result;
			if (ViewModel.DocumentType == enumDocumentType.Receipt)
			{
				result = await FinalizeDocument();
			}
			else
			{
				result = await FinalizeInvoiceDocument(shouldPrintInvoice.Value);
			}

			// A failed receipt or invoice finalization deletes the booked transaction. A failed
			// deletion is reported but leaves the transaction in place.
			if (!result)
			{
				var removeResult = await Mediator.Send(new DeleteGiftCardTransactionCommand(requestResult2.Data.Id));

				if (!removeResult.IsSuccess)
				{
					await DialogMessageService.Error("[UWAGA!] Nie udało się wycofać płatności kartą podarunkową.");
				}
			}
		}
		catch (Exception ex)
		{
			await DialogMessageService.Message(ex.Message);
		}
		finally
		{
			ApplicationState.CanAddProductFromScannedBarCode = CanAddProductFromScannedBarCode();
		}
	}

	/// <summary>
	/// Splits the total across several methods. Gift-card parts are charged first and their
	/// transaction ids collected. If any charge fails, or finalization later fails, every collected
	/// transaction is deleted.
	/// </summary>
	public async Task CombinedPayment()
	{
		ApplicationState.CanAddProductFromScannedBarCode = false;

		try
		{
			if (!await ValidateBeforeFinalize())
				return;


			if (!ViewModel.HasFiscalPositions && CurrentCompanyService.VatNpSettings != NonVatPositionSettings.Ignore)
			{
				await DialogMessageService.Message("Wszystkie pozycje na liście posiadają stawkę VAT NP. Nie można dokończyć sprzedaży.");
				return;
			}

			bool? shouldPrintInvoice = (ViewModel.DocumentType == enumDocumentType.Invoice)
								? await ViewModel.AskWhetherToPrintInvoiceAsync()
								: true;

			if (shouldPrintInvoice == null)
			{
				return;
			}

			await ValidateProductStock();

			if (!await EnsureClientCardScannedIfRequiredAsync())
				return;

			// An empty list means the user produced no split, which ends the flow without changes.
			var combinedPayments = await CombinedPaymentService.GetCombinedPayments(ViewModel.ValueGross);
			if (combinedPayments.Count == 0)
			{
				return;
			}

			var performedGiftCardTransactions = new List<int>();

			// Deletes each collected transaction separately, so one failing deletion does not stop
			// the rest.
			async Task RemoveGiftCardTransactions()
			{
				foreach (var transactionId in performedGiftCardTransactions)
				{
					try
					{
						var removeResult =
							await Mediator.Send(new DeleteGiftCardTransactionCommand(transactionId));

						if (!removeResult.IsSuccess)
						{
							await DialogMessageService.Error(
								$"[UWAGA!] Nie udało się wycofać płatności kartą podarunkową Id = [{transactionId}].");
						}
					}
					catch (Exception ex)
					{
						await DialogMessageService.Error(ex.Message);
					}
				}
			}

			bool paymentSucceeded = true;
			// Non-gift-card parts are skipped here; they become payment entries only through
			// DomainPrepareCombinedPayments.
			foreach (var combinedPayment in combinedPayments)
			{
				if (combinedPayment.PaymentType != PaymentType.GiftCard)
				{
					continue;
				}

				try
				{
					var requestResult =
						await Mediator.Send(
							new AddGiftCardTransactionCommand((int)combinedPayment.GiftCardReleaseId!, combinedPayment.PaymentValue));

					if (!requestResult.IsSuccess)
					{
						string errorMessage = requestResult.ErrorCode switch
						{
							404 => $"Nie odnaleziono wydania zeskanowanej karty podarunkowej o id {combinedPayment.GiftCardReleaseId}",
							ErrorCode.GIFT_CARD_INSUFFICIENT_BALANCE =>
								$"[API] Kwota na karcie nie pozwala na zapłatę w wysokości {combinedPayment.PaymentValue:n2} PLN",
							_ => $"Wystąpił nieoczekiwany błąd podczas płatności kartą podarunkową."
						};
						// The loop keeps going after a failure, so later cards may still be
						// charged before everything is rolled back.
						paymentSucceeded = false;
						await DialogMessageService.Error(errorMessage);
					}
					else
					{
						performedGiftCardTransactions.Add(requestResult.Data.Id);
					}
				}
				catch (Exception ex)
				{
					paymentSucceeded = false;
					await DialogMessageService.Error(ex.Message);
				}
			}

			if (!paymentSucceeded)
			{
				await RemoveGiftCardTransactions();
				return;
			}

			ViewModel.DomainPrepareCombinedPayments(combinedPayments);

			if (ViewModel.DocumentType == enumDocumentType.Receipt)
			{
				var result = await FinalizeDocument();
				if (!result)
				{
					await RemoveGiftCardTransactions();
				}
			}
			else
			{
				var result = await FinalizeInvoiceDocument(shouldPrintInvoice.Value);
				if (result == false)
				{
					await RemoveGiftCardTransactions();
				}
			}
		}
		finally
		{
			ApplicationState.CanAddProductFromScannedBarCode = CanAddProductFromScannedBarCode();
		}
	}

	/// <summary>
	/// Returns null when the dialog produces no result or its data is not an answer value.
	/// ValidateBeforeFinalize treats null as cancel.
	/// </summary>
	public async Task<ChangeToInvoiceAnswer?> ChangeToInvoiceQuestion()
	{
		return (await DialogMessageService.ShowNotification<ChangeToInvoiceDocumentQuestion>(null,
			new DialogParameters(), new DialogOptions
			{
				MaxWidth = MaxWidth.Small
			}).Result)?.Data as ChangeToInvoiceAnswer?;
	}

	/// <summary>
	/// Returns false only when the user agrees to scan and the scan or lookup then fails; that
	/// aborts the payment. The prompt is skipped when the setting is off or a card number is
	/// already on the sale.
	/// </summary>
	private async Task<bool> EnsureClientCardScannedIfRequiredAsync()
	{
		if (!CurrentCompanyService.InformAboutMissingClientCardBeforePayment ||
		    !string.IsNullOrEmpty(ViewModel.ClientCardNumber))
		{
			return true;
		}

		if ((await DialogMessageService
			    .ShowQuestionDialog(CustomizableDialogType.Information,
				    "Nie zeskanowano karty lojalnościowej. Czy chcesz zeskanować kartę?",
				    "Karta lojalnościowa", "Tak", "Nie")).Canceled)
		{
			// Declining to scan does not block the payment.
			return true;
		}

		return await AddClientCardFromScannerAsync("Karta lojalnościowa");
	}

	/// <summary>
	/// Returns null for a cancelled or missing dialog result, or for data that is not a conversion
	/// type.
	/// </summary>
	private async Task<DocumentConversionType?> SelectDocumentConversionType()
	{
		var result = DialogMessageService.ShowNotification<SelectDocumentConversionDialog>(
			null,
			null,
			new DialogOptions { BackdropClick = false, NoHeader = true, FullScreen = false });

		var dialogResult = await result.Result;
		if (dialogResult?.Canceled ?? true)
		{
			return null;
		}

		var value = dialogResult.Data;

		return value as DocumentConversionType?;
	}

	/// <summary>
	/// When warehouse documents without a sale document are not allowed, the only possible
	/// conversion is to an invoice, so no choice is offered.
	/// </summary>
	public async Task ChangeDocument()
	{
		if (!CurrentCompanyService.AllowIssuingWarehouseDocumentWithoutSaleDocument)
		{
			await ChangeToInvoice();
			return;
		}

		var selectedType = await SelectDocumentConversionType();
		switch (selectedType)
		{
			case DocumentConversionType.Invoice:
				{
					await ChangeToInvoice();
					break;
				}
			case DocumentConversionType.WarehouseDocument:
				{
					await ChangeToWarehouseDocument();
					break;
				}
			// Covers the null returned by a cancelled choice: nothing changes.
			default:
				{
					return;
				}
		}
	}

	/// <summary>
	/// Issues a warehouse document without payment. The view-model flag stops a second issue while
	/// one is running.
	/// </summary>
	public async Task IssueWarehouseDocument()
	{
		if (ViewModel.IsIssuingWarehouseDocument)
		{
			return;
		}

		await ValidateProductStock();

		// Throws instead of showing a dialog; the caller has to make sure the document type is
		// WarehouseDocument before calling.
		if (ViewModel.DocumentType != enumDocumentType.WarehouseDocument)
		{
			throw new InvalidOperationException($"Nie można wystawić dokumentu typu {ViewModel.DocumentType} bez płatności.");

		}

		var requestResult = await ViewModel.DomainSendWarehouseDocumentAsync();

        if (!requestResult.IsSuccess)
		{
			await DialogMessageService.Error(requestResult.Message, "Wystawienie dokumentu WZ");
			return;
		}

		await DialogMessageService.Message($"Wystawiono dokument WZ: {requestResult.Data.DocumentNumber}");

		// The view model is reset only after a successful issue, so a failed request keeps the
		// positions for another try.
		await PrepareViewModel();
	}

	/// <summary>
	/// Converts the sale to an invoice. An existing contractor is used directly; otherwise the user
	/// picks one, starting from the entered identifier. A cancelled pick, or data that is not a
	/// ContractorViewModel, leaves the document type unchanged, which ValidateBeforeFinalize
	/// checks.
	/// </summary>
	public async Task ChangeToInvoice()
	{
		if (ViewModel.Contractor == null)
		{
			var result = await DialogMessageService.ShowNotification<SelectContractor>(null,
				new DialogParameters { { nameof(SelectContractor.ContractorIdentifier), ViewModel.ContractorIdentifier } },
				new DialogOptions
				{
					BackdropClick = false,
					NoHeader = true,
					FullScreen = true
				}).Result;

			if (result.Canceled)
			{
				return;
			}

			if (result.Data is ContractorViewModel contractor)
			{
				ViewModel.ChangeToInvoice(contractor);
			}
		}
		else
		{
			ViewModel.ChangeToInvoice(Mapper.Map<ContractorViewModel>(ViewModel.Contractor));
		}

		StateHasChanged();
	}

	/// <summary>
	/// Same contractor selection as ChangeToInvoice, but the view model's conversion to a warehouse
	/// document is awaited.
	/// </summary>
	public async Task ChangeToWarehouseDocument()
	{
		if (ViewModel.Contractor == null)
		{
			var result = await DialogMessageService.ShowNotification<SelectContractor>(null,
				new DialogParameters { { nameof(SelectContractor.ContractorIdentifier), ViewModel.ContractorIdentifier } },
				new DialogOptions
				{
					BackdropClick = false,
					NoHeader = true,
					FullScreen = true
				}).Result;

			if (result.Canceled)
			{
				return;
			}

			if (result.Data is ContractorViewModel contractor)
			{
				await ViewModel.ChangeToWarehouseDocument(contractor);
			}
		}
		else
		{
			await ViewModel.ChangeToWarehouseDocument(Mapper.Map<ContractorViewModel>(ViewModel.Contractor));
		}

		StateHasChanged();
	}

	/// <summary>
	/// Sends the amount to the terminal while a cancellable status dialog is shown. Every exception
	/// is converted into a failed PaymentResult, so callers only have to check the result.
	/// </summary>
	private async Task<PaymentResult> RealiseCardPayment(bool isBlikPayment)
	{
		IDialogReference dialogReference = null;
		try
		{
			var progress = new SynchronousProgress<PaymentStatusMessage>();
			// Terminal progress messages are marshalled through InvokeAsync before the status
			// dialog's text is updated.
			progress.ProgressChanged += (sender, e) =>
			{
				_ = InvokeAsync(() =>
				{
					(dialogReference.Dialog as CardPaymentStatus)?.ChangeMessage(e.Message, e.IsLongMessage);
				});
			};

			// Handed to the status dialog so the user can cancel the wait; the same token goes to
			// the terminal call.
			var cts = new CancellationTokenSource();
			dialogReference = DialogMessageService
				.ShowNotification<CardPaymentStatus>(null,
				new DialogParameters
				{
					{ nameof(CardPaymentStatus.Message), "Realizacja płatności w toku..."},
					{ nameof(CardPaymentStatus.CancellationTokenSource), cts }
				},
				new DialogOptions
				{
					BackdropClick = false,
					NoHeader = true
				});


			var paymentResult = await PaymentService
				.SendCardPaymentAsync(ViewModel.ValueGross, isBlikPayment, cts.Token, progress);

			if (dialogReference is not null)
				DialogMessageService.HideNotification(dialogReference);

			return paymentResult;
		}
		catch (TerminalIsInInvalidStateException)
		{
			return new PaymentResult
			{
				FailedType = PaymentFailedType.TerminalIsBusy,
				FailedDetails = "Terminal zajęty, anuluj wszystkie aktywne operacje na terminalu i spróbuj ponownie",
				Succedeed = false
			};
		}
		catch (ConnectionException)
		{
			// Connection failures, rejected amounts and any other exception are reported as
			// Declined, so CardPayment offers no status check for them.
			return new PaymentResult
			{
				FailedType = PaymentFailedType.Declined,
				FailedDetails = $"Błąd połączenia z terminalem. Nie można przyjąć płatności.",
				Succedeed = false
			};
		}
		catch (ArgumentException)
		{
			return new PaymentResult
			{
				FailedType = PaymentFailedType.Declined,
				FailedDetails = "Kwota nie może być mniejsza lub równa 0",
				Succedeed = false
			};
		}
		catch (Exception ex)
		{
			return new PaymentResult
			{
				FailedType = PaymentFailedType.Declined,
				FailedDetails = $"Wystąpił nieoczekiwany błąd: {ex.Message}",
				Succedeed = false
			};
		}
		finally
		{
			// Closes the status dialog on the exception paths as well.
			if (dialogReference is not null)
				DialogMessageService.HideNotification(dialogReference);
		}
	}

	/// <summary>
	/// Fiscal printing comes first, and the sale is sent to the server only after printing
	/// succeeds. A failed print offers a retry, which calls this method recursively with its own
	/// waiter. It returns false only when the user gives up.
	/// </summary>
	private async Task<bool> FinalizeDocument()
	{
		bool isSuccees = false;

		using var cts = new CancellationTokenSource();

		try
		{
			// The waiter is delayed and tied to the token, so cancelling it in the finally stops a
			// waiter that has not yet appeared.
			await WaiterService.ShowDelayedWaiter(cts.Token);

			isSuccees = await PrintReceipt();

			if (isSuccees)
			{
				await ViewModel.DomainSendAsync();
				// Resetting after the send clears the sale for the next customer; on failure the
				// positions stay for the retry.
				await PrepareViewModel();
			}
			else
			{
				var result =
					await DialogMessageService.ShowNotification<CardPaymentDeclinedDialog>(null,
						new DialogParameters
						{
							{ nameof(CardPaymentDeclinedDialog.Title), "Fiskalizacja dokumentu" },
							{ nameof(CardPaymentDeclinedDialog.Description), "Nie udało się wydrukować paragonu" }

                    },
						new DialogOptions
						{
							BackdropClick = false,
							NoHeader = true
						}).Result;

				if (!result.Canceled)
				{
					return await FinalizeDocument();
				}
			}

			return isSuccees;
		}
		finally
		{
			cts.Cancel();
			WaiterService.HideWaiter();
		}
	}

	/// <summary>
	/// Issues the invoice on the server, then prints it if requested. It returns false only when
	/// issuing fails and the user gives up retrying. A failed print still returns true, so callers
	/// do not roll back gift-card charges for it.
	/// </summary>
	private async Task<bool> FinalizeInvoiceDocument(bool shouldPrintInvoice)
	{
		bool isSuccees = false;

		using var cts = new CancellationTokenSource();
		try
		{
			await WaiterService.ShowDelayedWaiter(cts.Token);

			IssueInvoiceCommandResponse response = await ViewModel.DomainSendInvoiceAsync();
			// A null response is the only failure signal used here.
			isSuccees = response != null;

			if (isSuccees)
			{
				if (shouldPrintInvoice)
				{
					// PrintInvoice resets the view model itself on success or on cancel; without
					// printing, the reset happens here.
					await PrintInvoice(response, ViewModel.GetPaymentFormName());
				}
				else
				{
					await PrepareViewModel();
				}
			}
			else
			{
				var result =
					await DialogMessageService.ShowNotification<CardPaymentDeclinedDialog>(null, new DialogParameters
						{
							{ nameof(CardPaymentDeclinedDialog.Title), "Wystawienie faktury" },
							{ nameof(CardPaymentDeclinedDialog.Description), "Nie udało się wystawić faktury" }
						},
						new DialogOptions
						{
							BackdropClick = false,
							NoHeader = true
						}).Result;

				if (!result.Canceled)
				{
					return await FinalizeInvoiceDocument(shouldPrintInvoice);
				}
			}

			return isSuccees;
		}
		finally
		{
			cts.Cancel();
			WaiterService.HideWaiter();
		}
	}

	/// <summary>
	/// Fiscalises the receipt and turns any failure into a dialog and a false result. ErrorNumber
	/// 484 gets its own message, separate from other printer errors.
	/// </summary>
	private async Task<bool> PrintReceipt()
	{
		try
		{
			FiscalizationResult fiscalized = await ViewModel.DomainFiscalizeAsync();

			if (!fiscalized.IsSuccess)
			{
				if (fiscalized.ErrorNumber == 484)
				{
					await DialogMessageService.Message(
						"Brak uprawnień do otwarcia paragonu/faktury. Spróbuj uruchomić ponownie drukarkę.");
				}
				else
				{
					await DialogMessageService.Message("Nie udało się wydrukować paragonu, sprawdź ustawienia drukarki fiskalnej.");
				}
			}

			return fiscalized.IsSuccess;
		}
		catch (Exception ex)
		{
			await DialogMessageService.Message(ex.Message);
			return false;
		}
	}

	/// <summary>
	/// Prints a card confirmation only on the two listed terminal models, only when the terminal
	/// has no printer of its own and the details carry a card brand name. It returns true once the
	/// print was requested.
	/// </summary>
	private async Task<bool> PrintCardConfirmation(TerminalPaymentDetails terminalPaymentDetails)
	{
		using var cts = new CancellationTokenSource();

		try
		{
			await WaiterService.ShowDelayedWaiter(cts.Token);

			if (!((PaymentService.TerminalModel == TerminalModelType.Verifone ||
				   PaymentService.TerminalModel == TerminalModelType.Montis) &&
				  terminalPaymentDetails != null &&
				  PaymentService.IsTerminalWithPrinter == false &&
				  !string.IsNullOrEmpty(terminalPaymentDetails.CardBrandName)))
				return false;

			DialogResult result = null;

			// The customer-copy question is asked only for successful transactions. For failed
			// ones result stays null, so the print call receives true.
			if (terminalPaymentDetails != null && terminalPaymentDetails.TransactionResult == TransactionResult.Success)
			{
				result = await DialogMessageService.ShowQuestionDialog(CustomizableDialogType.Information,
					"Czy chcesz wydrukować kopię dla klienta?",
					"Potwierdzenie płatności", "Tak", "Nie");
			}

			// The second argument is true unless the user answered No to the customer copy.
			await ViewModel.DomainPrintCardConfirmation(terminalPaymentDetails, result?.Canceled != true);

			return true;
		}
		catch (Exception ex)
		{
			await DialogMessageService.Message(ex.Message);
			return false;
		}
		finally
		{
			// Cancelling stops a delayed waiter that has not appeared yet, on every exit path.
			cts?.Cancel();
			WaiterService.HideWaiter();
		}
	}

	/// <summary>
	/// Fiscalises an invoice that FinalizeInvoiceDocument has already issued on the server, so a
	/// failure here cannot undo the issue. It only offers to retry printing or to leave the rest of
	/// the process to be done elsewhere.
	/// </summary>
	private async Task PrintInvoice(IssueInvoiceCommandResponse model, string paymentForm)
	{
		try
		{
			// Null payment form names fall back to the cash label.
			paymentForm ??= "gotówka";

			FiscalizationResult fiscalized = await ViewModel.DomainFiscalizeInvoiceAsync(model, paymentForm);

			if (!fiscalized.IsSuccess)
			{
				if (fiscalized.ErrorNumber == 484)
				{
					await DialogMessageService
						.Message(
							"Brak uprawnień do otwarcia paragonu/faktury. Spróbuj uruchomić ponownie drukarkę.");
				}
				else
				{
					await DialogMessageService
						.Message("Nie udało się wydrukować faktury, sprawdź ustawienia drukarki fiskalnej.");
				}
			}

			//jeżeli faktura została poprawnie wydrukowana
			if (fiscalized.IsSuccess)
			{
				// After a successful print, the fiscalised status is reported back; a failed
				// update is shown but the sale is still reset.
				if (!await ViewModel.DomainSendFiscalizeInvoice())
				{
					await DialogMessageService
						.Message(
							"Nie udało się zaktualizować status fiskalizacji faktury w Lorvomex Handel!");
				}

				await PrepareViewModel();
			}
			else
			{
				var result = await DialogMessageService
					.ShowNotification<CardPaymentDeclinedDialog>(null, new DialogParameters
						{
							{ nameof(CardPaymentDeclinedDialog.Title), "Wydruk dokumentu" },
							{ nameof(CardPaymentDeclinedDialog.Description), $"Nie udało się wydrukować faktury, sprawdź ustawienia drukarki fiskalnej. UWAGA: Dokument został już wystawiony w Lorvomex Handel!" },
							{
								nameof(CardPaymentDeclinedDialog.OnRetry), EventCallback.Factory.Create<MouseEventArgs>(this, async () =>
								{
									// The retry action runs inside the open dialog with its own
									// waiter and calls this method again for the same model and
									// payment form.
									using var cts = new CancellationTokenSource();
									try
									{
										await WaiterService.ShowDelayedWaiter(cts.Token);
										await PrintInvoice(model, paymentForm);
									}
									finally
									{
										cts.Cancel();
										WaiterService.HideWaiter();
									}
								})
							}
						},
					new DialogOptions
					{
						BackdropClick = false,
						NoHeader = true
					}).Result;

				// Only a cancelled dialog resets the view model here; a successful retry resets it
				// through its own call.
				if (result.Canceled)
				{
					await DialogMessageService.Message("Wydruk faktury został anulowany. Proces fiskalizacji dokumentu należy kontynuować w programie Lorvomex Handel.");
					await PrepareViewModel();
				}
			}
		}
		catch (Exception ex)
		{
			await DialogMessageService.Message(ex.Message);
		}
	}

	/// <summary>
	/// Shared gate for every payment flow. It returns false when the value is at or above the cap,
	/// or when the view model suggests an invoice and the user cancels or the conversion does not
	/// happen.
	/// </summary>
	private async Task<bool> ValidateBeforeFinalize()
	{
		if (!isValidValueGross)
		{
			await DialogMessageService.Message($"Wartość paragonu nie może być większa niż {100_000_000:n2} zł.");
			return false;
		}

		if (ViewModel.ShouldChangeToInvoice())
		{
			switch (await ChangeToInvoiceQuestion())
			{
				case ChangeToInvoiceAnswer.Continue:
					break;
				case ChangeToInvoiceAnswer.ChangeToInvoice:
					await ChangeToInvoice();
					// The user may back out of contractor selection; the payment continues only if
					// the document really became an invoice.
					if (ViewModel.DocumentType == enumDocumentType.Invoice)
					{
						break;
					}

					return false;
				case ChangeToInvoiceAnswer.Cancel:
				default:
					return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Lets the cashier finish a card sale whose terminal result was unclear, treating the payment
	/// as a card payment. Without the cached permission, an authorising user must confirm first.
	/// </summary>
	private async Task MarkPaymentAsCompleted(bool shouldPrintInvoice)
	{
		try
		{
			if (!canMarkPaymentAsCompleted)
			{
				if ((await DialogMessageService.ShowNotification<UpgradeUserDialog>(null, new DialogParameters() {
					{ nameof(UpgradeUserDialog.Permission),
					Permission.MarkPaymentAsCompleted } }, new DialogOptions
					{
						BackdropClick = false,
						NoHeader = true
					}).Result).Canceled) return;
			}

			ViewModel.DomainPrepareCardPayment();

			if (ViewModel.DocumentType == enumDocumentType.Receipt)
			{
				await FinalizeDocument();
			}
			else
			{
				await FinalizeInvoiceDocument(shouldPrintInvoice);
			}
		}
		catch (Exception ex)
		{
			await DialogMessageService.Message($"Wystąpił nieoczekiwany błąd: {ex.Message}");
		}
	}

	/// <summary>
	/// Asks the terminal for the last payment's status. On success it closes the stored failure
	/// dialog, prints the confirmation and finalizes. On failure it offers to print the terminal's
	/// confirmation when the terminal has no printer and a card brand name is present.
	/// </summary>
	private async Task CheckPaymentStatus(bool shouldPrintInvoice)
	{
		try
		{
			var result = await PaymentService.CheckLastPaymentStatus();

			DialogResult dialogResult = null;

			if (!result.Succedeed)
			{
				if (!string.IsNullOrEmpty(result.TerminalData.CardBrandName) && PaymentService.IsTerminalWithPrinter == false)
				{
					dialogResult = await DialogMessageService.ShowQuestionDialog(CustomizableDialogType.Information, "Nie udało się zrealizować płatności! Nie można dokończyć sprzedaży",
									"Status ostatniej płatności", "Tak", "Nie", "Czy chcesz wydrukować potwierdzenie płatności?");
				}
				else
				{
					await DialogMessageService.Error("Nie udało się zrealizować płatności! Nie można dokończyć sprzedaży");
					// Setting a cancelled result keeps the print step below from running on this
					// branch.
					dialogResult = DialogResult.Cancel();
				}

				if (dialogResult != null && !dialogResult.Canceled)
				{
					await PrintCardConfirmation(result.TerminalData);
				}
			}
			else
			{
				await DialogMessageService.Message("Transakcja zakończona pomyślnie! Nastąpi dokończenie procesu sprzedaży",
						"Status ostatniej płatności");

				DialogMessageService.HideNotification(DialogReference);

				await PrintCardConfirmation(result.TerminalData);

				ViewModel.DomainPrepareCardPayment();

				if (ViewModel.DocumentType == enumDocumentType.Receipt)
				{
					await FinalizeDocument();
				}
				else
				{
					await FinalizeInvoiceDocument(shouldPrintInvoice);
				}
			}
		}
		catch (TerminalIsInInvalidStateException)
		{
			await DialogMessageService.Error("Terminal zajęty, anuluj wszystkie aktywne operacje na terminalu i spróbuj ponownie");
		}
		catch (Exception)
		{
			await DialogMessageService.Error("Wystąpił błąd podczas wykonywania operacji! Sprawdź status transakcji na terminalu!");
		}
	}

	/// <summary>
	/// Opens the identifier input and asks the JavaScript keyboard helper to show a numeric
	/// keyboard for the field with id nipInputField.
	/// </summary>
	private async Task OpenNipWindow()
	{
		isNipWindowOpen = true;
		await JS.InvokeVoidAsync("OSK.showNumericKeyboardForField", "nipInputField");
	}

	/// <summary>
	/// Stores the identifier typed in the window on the view model and closes the window.
	/// </summary>
	private void AddNip(string nip)
	{
		ViewModel.ContractorIdentifier = nip;

		HideNipWindow();
	}

	private void ClearNIP()
	{
		ViewModel.ClearNIP();
	}

	private void ClearClientCard()
	{
		ViewModel.ClearClientCard();
	}

	private void HideNipWindow()
	{
		isNipWindowOpen = false;
	}

	/// <summary>
	/// Waits briefly so the changed row can render, then scrolls to its element id. For example,
	/// position No 3 scrolls to "product-no-3".
	/// </summary>
	private async Task ViewModel_PositionAddedOrQuantityChanged(SaleDocumentPositionViewModel position)
	{
		await Task.Delay(20);

		await JS.InvokeVoidAsync("scrollToElement", $"product-no-{position.No}");
	}

	/// <summary>
	/// Recomputes the scan flag from the new page, so barcodes add products only while Sell is
	/// shown, then refreshes the top bar and the layout.
	/// </summary>
	private void SelectedPageChanged(NavigationPageModel newPage)
	{
		Parameters = newPage.Parameters;
		SelectedPage = newPage.ApplicationPage;
		ApplicationState.CanAddProductFromScannedBarCode = CanAddProductFromScannedBarCode();

		topBarMenu?.RefreshMe();

		StateHasChanged();
	}

	private bool CanAddProductFromScannedBarCode()
	{
		return SelectedPage == ApplicationPage.Sell;
	}

	private async Task PrepareViewModel()
	{
		await ViewModel.PrepareViewModel();
	}

	/// <summary>
	/// Warns about positions whose quantity exceeds the stock available for sale; the warning never
	/// stops the sale. It is skipped when the setting is off, or when the document is a warehouse
	/// document and such documents are allowed.
	/// </summary>
	private async Task ValidateProductStock()
	{
		if (!CurrentCompanyService.InformAboutOutOfStockProduct || (CurrentCompanyService.AllowIssuingWarehouseDocumentWithoutSaleDocument && ViewModel.DocumentType == enumDocumentType.WarehouseDocument))
		{
			return;
		}

		// Each product id is queried once even if several positions share it.
		var productsIdsToAdd = ViewModel.Positions.Select(x => x.ProductId).Distinct().ToList();
		var listOfStocksResult = await Mediator.Send(new RetrieveProductStocksByIdAndWarehouseQuery(productsIdsToAdd));

		if (!listOfStocksResult.IsSuccess)
		{
			await DialogMessageService.Message("Błąd podczas pobierania stanów magazynowych.", "Stany handlowe");
			return;
		}

		// Duplicate ProductId entries in the response would make ToDictionary throw; the caller's
		// catch or the framework would then see the exception.
		var dictionary = listOfStocksResult.Data.Stocks.ToDictionary(p => p.ProductId, p => p);

		List<string> notEnoughStockInformations = new();
		foreach (var position in ViewModel.Positions)
		{
			if (dictionary.TryGetValue(position.ProductId, out var productStock))
			{
				// Services and cards are never counted as short. For example, a stock product with
				// QuantityForSale 2 on a position of quantity 3 is listed.
				if (productStock.ProductType != ProductType.Service &&
					productStock.ProductType != ProductType.Card &&
					productStock.QuantityForSale < position.Quantity)
				{
					notEnoughStockInformations.Add($"Pozycja: {position.No}. { position.ProductName}. (Wymagane: {position.Quantity}, Dostępne: {productStock.QuantityForSale})");
				}
			}
			else if (decimal.Zero < position.Quantity)
			{
				notEnoughStockInformations.Add($"Pozycja: {position.No}. { position.ProductName}. (Wymagane: {position.Quantity}, Dostępne: 0)");
			}
		}

		if (notEnoughStockInformations.Count > 0)
		{
			// The dialog's result is awaited only to wait for it to close; its answer does not
			// matter.
			await DialogMessageService.ShowNotification<StockMessageDialog>(null,
				new DialogParameters
				{
					{ nameof(StockMessageDialog.HeaderText), "Stany handlowe" },
					{ nameof(StockMessageDialog.Text), "Do sprzedaży dodane zostały towary,\r\n które nie posiadają wystarczającego stanu handlowego:" },
					{ nameof(StockMessageDialog.PositionsInfoText), notEnoughStockInformations },
					{ nameof(StockMessageDialog.FooterText), "Po zakończeniu sprzedaży nie zostanie wystawiony dokument wydania magazynowego" }
				},
				new DialogOptions
				{
					BackdropClick = false,
					NoHeader = true,
					MaxWidth = MaxWidth.Medium
				}).Result;
		}
	}

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	/// <summary>
	/// Runs once: later calls return at once. It removes the handlers added during initialization
	/// so the services no longer call back into this component.
	/// </summary>
	protected virtual void Dispose(bool disposing)
	{
		if (isDisposed)
		{
			return;
		}

		if (disposing)
		{
			BarcodeScanner.NewBarcodeScanned -= AddNewProduct;
			ViewModel.ViewModelStateChanged -= RefreshMainPage;
			ViewModel.PositionAddedOrQuantityChanged -= ViewModel_PositionAddedOrQuantityChanged;

			ConnectionsInfo.OnStateChanged -= RefreshMainPageAsync;

			CombinedPaymentService.CardPaymentRealized -= PrintCardConfirmation;
		}

		isDisposed = true;
	}
}
