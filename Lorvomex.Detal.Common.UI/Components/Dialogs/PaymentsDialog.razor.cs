/*
 * Collects an amount and a description for a cash deposit or withdrawal, chosen by the Type
 * parameter. Submit checks an upper limit and asks for confirmation. It then sends the matching
 * command through MediatR and closes the dialog only on success, reporting each outcome through
 * the message service. After the first render, a JavaScript call opens an on-screen numeric
 * keyboard for the input field.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MudBlazor;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Server.Application.Features.Payments.Commands;
using static Lorvomex.Detal.Server.Shared.WellKnown.AppEnums;

namespace Lorvomex.Detal.Common.UI.Components.Dialogs
{
	public partial class PaymentsDialog : ComponentBase

	{
		#region Fields

		//OSK
		[Inject] private IReceiptQueueService ReceiptQueue { get; set; }
		[Inject] private IOSKService OSKService { get; set; }

		//Navigation
		[Inject] private INavigationService NavigationService { get; set; }

		//Waiter
		[Inject] private IWaiterService WaiterService { get; set; }

		//Alerts
		[Inject] private IDialogMessageService DialogMessageService { get; set; }


		//Http communiation
		[Inject] private MediatR.IMediator Mediator { get; set; }

		//Barcode
		[Inject] private IBarcodeScannerService BarcodeScanner { get; set; }

		//AppStyle
		[Inject] private IWebApplicationStyleSupplier StyleSupplier { get; set; }

		[Inject] protected IJSRuntime JS { get; set; }

		#endregion

		[CascadingParameter] public MudDialogInstance MudDialog { get; set; }
		private bool isLoading = false;
		[Parameter] public OperationType Type { get; set; }
		/// <summary>
		/// True for any amount of zero or less: 0.00 disables submitting and 0.01 enables it.
		/// </summary>
		private bool SubmitDisabled => AmountValue <= default(decimal);
		private decimal AmountValue { get; set; }
		private string Description { get; set; }
		private string Title { get; set; }

		private async Task Submit()
		{
			// Amounts strictly above one million are rejected before confirmation: 1,000,000.00
			// passes, while 1,000,000.01 shows the limit message and returns.
			if (AmountValue > 1000000)
			{
				await DialogMessageService.Message($"Kwota nie może być większa niż {1000000:n2} zł.");
				return;
			}

			var confirmDialog = await DialogMessageService.ShowQuestionDialog(CustomizableDialogType.Warning,
				"Czy chcesz utworzyć " + (Type == OperationType.Deposit ? "Wpłatę" : "Wypłatę") + " na podana kwotę?",
				"Wystawienie dokumentu " + (Type == OperationType.Deposit ? "Wpłaty" : "Wypłaty"), "Utwórz", "Anuluj",
				$" {AmountValue:n2} zł.");

			// Cancelling the confirmation returns early and leaves the dialog open with its
			// entered values.
			if (confirmDialog.Canceled) return;

			// Any Type other than Deposit is handled as a withdrawal; both commands use cash as
			// the payment type.
			if (Type == OperationType.Deposit)
			{
				//API call
				var result = await Mediator.Send(new PublishDepositCommand(AmountValue, Description,
					PaymentType.Cash));

				if (result.IsSuccess)
				{
					//Message to user
					await DialogMessageService.Message("Pomyślnie wystawiono wpłatę");
					MudDialog.Close();
				}
				else
				{
					//Message to user
					await DialogMessageService.Message($"Nie udało się wystawić wpłaty. {string.Join("; ", result.Messages)}");
				}
			}
			else
			{
				//API call
				var result = await Mediator.Send(new PublishWithdrawalCommand()
				{
					Value = AmountValue,
					PaymentType = PaymentType.Cash,
					Description = Description
				});

				// Error code 409 is reported as insufficient cash in the register; any other
				// failure lists the returned messages joined by semicolons, and the dialog stays
				// open.
				if (result.IsSuccess)
				{
					//Message to user
					await DialogMessageService.Message("Pomyślnie wystawiono wypłatę");
					MudDialog.Close();
				}
				else if (result.ErrorCode == 409)
				{
					//Message to user
					await DialogMessageService.Message($"Nie udało się wystawić wypłaty. Nie ma wystarczająco dużo gotówki w kasie!");
				}
				else
				{
					//Message to user
					await DialogMessageService.Message($"Nie udało się wystawić wypłaty. {string.Join("; ", result.Messages)}");
				}
			}

		}

		protected override Task OnInitializedAsync()
		{
			// The method is not async, so the finally block resets isLoading as soon as the base
			// task is returned, before any render sees the true value.
			try
			{
				isLoading = true;
				Title = Type == OperationType.Deposit ? "Wpłata" : "Wypłata";
				return base.OnInitializedAsync();
			}
			finally
			{
				isLoading = false;
			}
		}

		protected override async Task OnAfterRenderAsync(bool firstRender)
		{
			if (firstRender)
			{
				// Runs only on the first render, once the element with this id exists in the DOM;
				// the page must have the OSK script object loaded.
				await JS.InvokeVoidAsync("OSK.showNumericKeyboardForField", "paymentsDialogInputField");
			}

			await base.OnAfterRenderAsync(firstRender);
		}

		public enum OperationType
		{
			Deposit = 1,
			Withdraw = 2
		}
	}
}
