/*
 * Runs a Blazor wizard that sets up a new company and its workstation one step at a time, then
 * saves the result. Each step is shown through a DynamicComponent whose type changeView picks from
 * WizardModel.CurrentStep. Every step gets the same WizardModel instance through Parameters and
 * writes its choices into it. OnNextClick validates the visible step and moves forward. On the
 * PaymentTerminal step it asks for confirmation, runs saveSettings, logs out and returns to
 * /Companies. OnBackClick moves back a step, and on the first step it falls through to cancel.
 */
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.Application.Models;
using Lorvomex.Detal.Common.UI.Components.AddCompanyWizard;
using Lorvomex.Detal.Common.UI.Components.Dialogs;
using Lorvomex.Detal.Common.UI.Icons;
using Lorvomex.Detal.Common.UI.Interfaces;

namespace Lorvomex.Detal.Common.UI.Layouts;

public partial class CompanyAddCreatror
{
	/// <summary>
	/// Starts true and is set back to false in the finally of OnParametersSet, even if building the
	/// first view throws.
	/// </summary>
	private bool isLoading = true;

	#region Services

	[Inject]
	private IReceiptQueueService ReceiptQueue { get; set; }
	[Inject]
	private IOSKService OSKService { get; set; }
	[Inject]
	public NavigationManager NavigationManager { get; set; }
	[Inject]
	private INavigationService NavigationService { get; set; }
	[Inject]
	private IWaiterService WaiterService { get; set; }
	[Inject]
	public ICurrentCompanyService CurrentCompanyService { get; set; }
	[Inject]
	private IDialogMessageService DialogMessageService { get; set; }
	[Inject]
	private IMediator Mediator { get; set; }
	[Inject]
	private IBarcodeScannerService BarcodeScanner { get; set; }
	[Inject]
	private IWebApplicationStyleSupplier StyleSupplier { get; set; }
	[Inject]
	public IFiscalPrinterConfigurationService FiscalPrinterConfigurationService { get; set; }
	[Inject]
	public ITerminalConfigurationService TerminalConfigurationService { get; set; }

	[Inject]
	public ILogger<CompanyAddCreatror> Logger { get; set; }

	#endregion

	[Parameter]
	public int Id { get; set; }

	/// <summary>
	/// Holds every choice made across all steps; OnParametersSet replaces it, so any progress is
	/// dropped whenever parameters are set again.
	/// </summary>
	public CompanyWizardModel WizardModel { get; set; }
	public Type CurrentStepType { get; set; }
	/// <summary>
	/// Passed to the DynamicComponent so each step receives the shared WizardModel under the key
	/// "WizardModel"; the steps and saveSettings both rely on that single instance.
	/// </summary>
	public Dictionary<string, object> Parameters { get; set; }

	/// <summary>
	/// Its Instance is the component of the step on screen, and formWidth and OnNextClick cast it
	/// to ICompanyWizardStep.
	/// </summary>
	DynamicComponent ActiveStepControl { get; set; }
	
	string formWithString => $"{formWidth}px";
	/// <summary>
	/// Falls back to 400 when no step is rendered or the instance is not an ICompanyWizardStep;
	/// otherwise each column adds 550, so a step with Columns = 2 gives 1100 and formWithString
	/// gives "1100px".
	/// </summary>
	private int formWidth
	{
		get
		{
			if (ActiveStepControl is null)
				return 400;

			var step = ActiveStepControl.Instance as ICompanyWizardStep;
			if (step is null)
				return 400;

			return step.Columns * 550;
		}
	}

	/// <summary>
	/// changeView sets CurrentStepType from the new model's CurrentStep; a step with no mapping
	/// throws NotImplementedException out of this method after isLoading is cleared.
	/// </summary>
	protected override void OnParametersSet()
	{
		try
		{
			isLoading = true;
			WizardModel = new CompanyWizardModel();
			Parameters = new Dictionary<string, object>
			{
				{ nameof(WizardModel), WizardModel }
			};

			changeView();
		}
		finally
		{
			isLoading = false;
		}

		StateHasChanged();
	}

	public async Task OnCloseClick()
	{
		await cancel();
	}

	/// <summary>
	/// The early return on the first step still runs the finally block, so the waiter is hidden
	/// after the cancel dialog closes.
	/// </summary>
	public async Task OnBackClick()
	{
		try
		{
			WaiterService.ShowWaiter();

			//Jak jest pierwszy krok kreatora, to wracamy do listy serwerów
			if (WizardModel.CurrentStep == CreatorStep.ServerDetails)
			{
				await cancel();
				return;
			}

			//Wracamy o jeden krok wstecz i zmieniamy widok

			WizardModel.PreviousStep();
			changeView();

			//Żeby się zdążył wyświetlić waiter
			await Task.Delay(100);
			StateHasChanged();
		}
		finally
		{
			WaiterService.HideWaiter();
			StateHasChanged();
		}
	}

	/// <summary>
	/// If the step instance is missing or Validate returns false, nothing changes and the finally
	/// block only hides the waiter. Any exception, including those thrown by saveSettings, is
	/// logged and shown as a message, and CurrentStep stays where it was so the user can try again.
	/// </summary>
	public async Task OnNextClick()
	{
		try
		{
			WaiterService.ShowWaiter();

			//Pobieramy komponent aktualnie wyświetlonego kroku
			var step = ActiveStepControl.Instance as ICompanyWizardStep;
			if (step is null)
				return;
			//Sprawdzamy czy formularz jest poprawny
			if (!await step.Validate())
				return;

			//Finalizujemy ustawienia

			if (WizardModel.CurrentStep == CreatorStep.PaymentTerminal)
			{
				//Zapisujemy ustawienia
				var result = await DialogMessageService.ShowQuestionDialog(CustomizableDialogType.Information, "Czy na pewno chcesz zapisać?", "Zapis", "Tak", "Nie");
				// A dismissed or declined dialog leaves the wizard on the last step without
				// saving.
				if (result is null || result.Canceled)
					return;

				await saveSettings();
				// Logout and navigation happen only after saveSettings returns without throwing,
				// so a failed save leaves the session in place.
				await Mediator.Send(new Common.Application.Features.Auth.Commands.LogoutCommand());
				CurrentCompanyService.LogOff();
				NavigationManager.NavigateTo("/Companies");
			}
			else
			{
				//Idziemy o krok dalej i zmieniamy widok
				WizardModel.NextStep();
			}

			// On the final step CurrentStep was not advanced, so this re-selects the same
			// component type.
			changeView();
			//Żeby się zdążył wyświetlić waiter
			await Task.Delay(100);
			StateHasChanged();
		}
		catch (Exception ex)
		{
			Logger.LogError(ex, "Wystąpił błąd w kreatorze");
			await DialogMessageService.Message($"{ex.Message}", "Wystąpił błąd");
		}
		finally
		{
			WaiterService.HideWaiter();
			StateHasChanged();
		}
	}

	/// <summary>
	/// Maps each CreatorStep value to its step component; a new step needs an arm here or it will
	/// throw NotImplementedException.
	/// </summary>
	private void changeView()
	{
		var newStepType = WizardModel.CurrentStep switch
		{
			CreatorStep.ServerDetails => typeof(ServerDetails),
			CreatorStep.Login => typeof(AdminLogin),
			CreatorStep.DocumentTypes => typeof(DocumentTypes),
			CreatorStep.StandaloneWarehouseDocumentSettings => typeof(StandaloneWarehouseDocumentSettings),
			CreatorStep.PaymentSettings => typeof(PaymentsSettings),
			CreatorStep.AdditionalPaymentSettings => typeof(AdditionalPaymentSettings),
			CreatorStep.GiftCardSettings => typeof(GiftCardSettings),
			CreatorStep.FiscalPrinter => typeof(FiscalPrinter),
			CreatorStep.PaymentTerminal => typeof(PaymentTerminal),
			_ => throw new NotImplementedException()
		};

		CurrentStepType = newStepType;
	}

	/// <summary>
	/// A null or cancelled answer does nothing. Logout is sent only when WizardModel.LoggedIn is
	/// set, and the page then navigates to /Companies.
	/// </summary>
	private async Task cancel()
	{
		var result = await DialogMessageService.ShowQuestionDialog(CustomizableDialogType.Information, "Czy na pewno chcesz porzucić zmiany?", "", "Tak", "Nie");
		if (result is not null && !result.Canceled)
		{
			if (WizardModel.LoggedIn)
			{
				await Mediator.Send(new Common.Application.Features.Auth.Commands.LogoutCommand());
				CurrentCompanyService.LogOff();
			}
			NavigationManager.NavigateTo("/Companies", false);
		}
	}

	/// <summary>
	/// Builds one SaveWorkstationSettingsCommand from the WizardModel selections. It sends that
	/// command first, then adds the company locally, then stores the printer and terminal
	/// configuration. Each failed response throws, and OnNextClick reports it.
	/// </summary>
	private async Task saveSettings()
	{
		//Dodajemy nową firmę w lokalnej bazie i aktualizujemy dane w current service
		var paymentMethods = new List<Server.Application.Features.Workstations.Commands.SaveWorkstationSettingsCommand.PaymentMethodSettings>();

		// Adds one entry per method from CurrentCompanyService, reading the selections by apm.Id.
		// Only the payment form id uses GetValueOrDefault, so a missing form id becomes the
		// default value.
		if (CurrentCompanyService.IsAdditionalPaymentEnable)
			foreach (var apm in CurrentCompanyService.AdditionalPaymentMethods)
			{
				paymentMethods.Add(new Server.Application.Features.Workstations.Commands.SaveWorkstationSettingsCommand.PaymentMethodSettings(
					apm.Id,
					WizardModel.SelectedAdditionalPaymentPaymentDocumentType[apm.Id].Id,
					WizardModel.SelectedAdditionalPaymentPaymentDocumentSerie[apm.Id].Id,
					WizardModel.SelectedAdditionalPaymentWithdrawalDocumentType[apm.Id].Id,
					WizardModel.SelectedAdditionalPaymentWithdrawalDocumentSerie[apm.Id].Id,
					WizardModel.SelectedAdditionalPaymentPaymentRegistry[apm.Id].Id,
					WizardModel.AdditionalPaymentFormIds.GetValueOrDefault(apm.Id)
				));
			}

		// Stays default when gift cards are disabled, and the command receives that together with
		// IsGiftCardEnable.
		Server.Application.Features.Workstations.Commands.SaveWorkstationSettingsCommand.GiftCardSettings giftCardSettings = default;
		if (CurrentCompanyService.IsGiftCardEnable)
			giftCardSettings = new Server.Application.Features.Workstations.Commands.SaveWorkstationSettingsCommand.GiftCardSettings(
				WizardModel.SelectedGiftCardDepartment.Id,
				WizardModel.SelectedGiftCardPaymentDocumentType.Id,
				WizardModel.SelectedGiftCardPaymentDocumentSerie.Id,
				WizardModel.SelectedGiftCardWarehouseDocumentType.Id,
				WizardModel.SelectedGiftCardWarehouseDocumentSerie.Id,
				WizardModel.SelectedGiftCardRegistry.Id,
				WizardModel.GiftCardPaymentFormId);

		// Stays null unless issuing a warehouse document without a sale document is allowed.
		Server.Application.Features.Workstations.Commands.SaveWorkstationSettingsCommand.WarehouseDocumentSettings? whSettings = null;
		if (CurrentCompanyService.AllowIssuingWarehouseDocumentWithoutSaleDocument)
			whSettings = new Server.Application.Features.Workstations.Commands.SaveWorkstationSettingsCommand.WarehouseDocumentSettings(
				WizardModel.StandaloneWarehouseSelectedDocumentType.Id,
				WizardModel.StandaloneWarehouseSelectedDocumentSerie.Id,
				WizardModel.StandaloneWarehouseSelectedDepartment.Id,
				WizardModel.StandaloneWarehouseSelectedKind.Id,
				WizardModel.StandaloneWarehouseSelectedCatalog.Id,
				WizardModel.StandaloneWarehouseSelectedMarker.Id
			);

		//Pierw ustawienia stanowiska
		var swsCmd = new Server.Application.Features.Workstations.Commands.SaveWorkstationSettingsCommand(
				WizardModel.WorkstationId.Value,
				WizardModel.SelectedWarehouse.Id,
				WizardModel.SelectedSalePriceType?.Id,
				new Server.Application.Features.Workstations.Commands.SaveWorkstationSettingsCommand.DocumentSettings(
					WizardModel.ReceiptSelectedDocumentType.Id,
					WizardModel.ReceiptSelectedDocumentSerie.Id,
					WizardModel.ReceiptSelectedDepartment.Id,
					WizardModel.ReceiptSelectedPaymentRegistry.Id,
					WizardModel.ReceiptSelectedPaymentForm.Id,
					WizardModel.ReceiptSelectedKind.Id,
					WizardModel.ReceiptSelectedCatalog.Id,
					WizardModel.ReceiptSelectedMarker.Id
					),
				new Server.Application.Features.Workstations.Commands.SaveWorkstationSettingsCommand.DocumentSettings(
					WizardModel.InvoiceSelectedDocumentType.Id,
					WizardModel.InvoiceSelectedDocumentSerie.Id,
					WizardModel.InvoiceSelectedDepartment.Id,
					WizardModel.InvoiceSelectedPaymentRegistry.Id,
					WizardModel.InvoiceSelectedPaymentForm.Id,
					WizardModel.InvoiceSelectedKind.Id,
					WizardModel.InvoiceSelectedCatalog.Id,
					WizardModel.InvoiceSelectedMarker.Id
					),
				new Server.Application.Features.Workstations.Commands.SaveWorkstationSettingsCommand.PaymentMethodSettings(
					null,
					WizardModel.SelectedCashPaymentDocumentType.Id,
					WizardModel.SelectedCashPaymentDocumentSerie.Id,
					WizardModel.SelectedCashWithdrawalDocumentType.Id,
					WizardModel.SelectedCashWithdrawalDocumentSerie.Id,
					WizardModel.SelectedCashPaymentRegistry.Id,
					WizardModel.CashPaymentFormId
					),
				new Server.Application.Features.Workstations.Commands.SaveWorkstationSettingsCommand.PaymentMethodSettings(
					null,
					WizardModel.SelectedCardPaymentDocumentType.Id,
					WizardModel.SelectedCardPaymentDocumentSerie.Id,
					WizardModel.SelectedCardWithdrawalDocumentType.Id,
					WizardModel.SelectedCardWithdrawalDocumentSerie.Id,
					WizardModel.SelectedCardPaymentRegistry.Id,
					WizardModel.CardPaymentFormId
					),
				giftCardSettings,
				paymentMethods,
				CurrentCompanyService.IsAdditionalPaymentEnable,
				CurrentCompanyService.IsGiftCardEnable,
				WizardModel.IssueWarehouseDocumentEnable,
				whSettings
			);

		// Cash and card settings are built with a null method id, while additional methods carry
		// apm.Id. WorkstationId.Value throws if no workstation id was set in an earlier step.
		var swsResp = await Mediator.Send(swsCmd);
		if (!swsResp.IsSuccess)
			throw new Exception("Nie udało się zapisać ustawień stanowiska");

		//Potem ustawienia firmy
		var response = await Mediator.Send(new Common.Application.Features.Companies.Commands.AddNewCompanyCommand
		{
			Name = WizardModel.Name,
			APIAddress = WizardModel.Address,
			DefaultLogin = WizardModel.DefaultLogin,
			WorkstationId = WizardModel.WorkstationId.Value
		});

		// When this fails, the workstation settings sent above have already been saved, and the
		// exception stops the printer and terminal configuration from being written.
		if (!response.IsSuccess)
			throw new Exception("Nie udało się zapisać ustawień w lokalnej bazie danych. Skontaktuj się z dostawcą oprogramowania");

		// The new local company id and the wizard's name become the current company before the
		// device configuration is saved.
		CurrentCompanyService.CompanyId = response.Data.Id;
		CurrentCompanyService.CompanyName = WizardModel.Name;

		// Fiscal printer configuration is saved in every case, using the chosen local interface id
		// in string form.
		await FiscalPrinterConfigurationService.SaveConfigurationAsync(new FiscalPrinterSettingsModel()
		{
			Protocol = WizardModel.Protocol.Protocol,
			PageCoding = WizardModel.PageCoding.PageCoding,
			LocalInterfaceId = WizardModel.LocalIpAddress.InterfaceID.ToString(),
			PrinterIP = WizardModel.FiscalPrinterIP,
			PrinterPort = WizardModel.FiscalPrinterPort,
		});

		// Terminal configuration is written only when a terminal model other than Unknown was
		// chosen, and its Timeout is fixed at 3600.
		if (WizardModel.SelectedModel != POSSettingsModel.TerminalModelType.Unknown)
		{
			await TerminalConfigurationService.SaveTerminalConfigurationAsync(new POSSettingsModel()
			{
				LocalInterfaceId = WizardModel.LocalIpAddress.InterfaceID.ToString(),
				TerminalID = WizardModel.TerminalId,
				Protocol = WizardModel.SelectedModel,
				TerminalIp = WizardModel.TerminalIp,
				TerminalPort = WizardModel.TerminalPort,
				Timeout = 3600,
				TerminalName = WizardModel.TerminalName,
				TerminalKeyName = WizardModel.TerminalKeyName,
				TerminalKeyPassword = WizardModel.TerminalKeyPassword,
				TerminalKeyVersion = WizardModel.TerminalKeyVersion,
				IsTerminalWithPrinter = WizardModel.IsTerminalWithPrintout,
			});
		}
	}
}
