/*
 * Runs a partial return (correction) of an existing sale document. Initialization maps the loaded
 * sale into an editable view model, marks weight positions from cached units of measure,
 * subscribes to quantity changes and loads the correction reasons. Saving checks that a reason is
 * chosen and builds correction positions from quantities above zero. It then asks for a refund
 * type, verifies the refund through a query and issues the correction command. For card refunds it
 * drives the terminal, prints terminal confirmations and offers retry, manual acceptance or a
 * status check; then it prints a return confirmation and navigates back to the sale document list.
 */
using AutoMapper;
using zaltelin.Fiscalization.Abstractions.Enums;
using zaltelin.Fiscalization.Abstractions.Models;
using zaltelin.Payments.Abstractions;
using zaltelin.Payments.eService.Exceptions;
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Lorvomex.Detal.Common.Application.Helpers;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.Application.Models;
using Lorvomex.Detal.Common.Infrastructure.Services;
using Lorvomex.Detal.Common.UI.Components;
using Lorvomex.Detal.Common.UI.Components.Dialogs;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Common.UI.Models;
using Lorvomex.Detal.Server.Application.Features.Sales.Commands;
using Lorvomex.Detal.Server.Application.Features.Sales.Responses;
using Lorvomex.Detal.Server.Shared.Utilty;
using Lorvomex.Detal.Server.Shared.Wrappers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lorvomex.Detal.Common.UI.Icons;
using Lorvomex.Detal.Common.UI.ViewModels;
using Lorvomex.Detal.Server.Application.Features;
using RefundType = Lorvomex.Detal.Server.Shared.WellKnown.AppEnums.RefundType;

namespace Lorvomex.Detal.Common.UI.Pages.SubPages
{
	public partial class PartialReturn : ComponentBase, IDisposable
	{
		[Inject]
		public IMapper Mapper { get; set; }

		[Inject]
		private IPaymentService PaymentService { get; set; }

		[Inject]
		public IFiscalPrinterService FiscalPrinterService { get; set; }

		[Inject]
		public ICacheService CacheService { get; set; }
		/// <summary>
		/// Set by Validate: holds the message when no reason is selected and is null after a
		/// successful check.
		/// </summary>
		public string ReasonTextError { get; set; } = string.Empty;
		/// <summary>
		/// Unrounded sum of return quantity times price, computed on save. It is replaced by the
		/// server's refund value when the command returns one, and is used for the verification
		/// query, the card refund amount and the final messages.
		/// </summary>
		private decimal refundValue = 0.0M;
		private bool isLoading = false;
		/// <summary>
		/// Makes Dispose(bool) run its cleanup only once.
		/// </summary>
		private bool isDisposed;
		/// <summary>
		/// The declined-card dialog shown by TryGetRefund, kept here so CheckRefundStatus can close
		/// it after a successful status check.
		/// </summary>
		public IDialogReference DialogReference { get; private set; }

		[CascadingParameter]
		public MudDialogInstance MudDialog { get; set; }

		[Parameter]
		public PartialReturnSaleDocumentViewModel SaleDocumentViewModel { get; set; }

		[Parameter]
		public RetrieveSaleByIdQueryResponse SaleDocument { get; set; }

		public List<CorrectionReasonsViewModel> CorrectionReasons { get; set; }

		public CorrectionReasonsViewModel Reason { get; set; }

		/// <summary>
		/// Each position's value goes through Calculator.RoundValue before summing, while
		/// refundValue sums unrounded products; this rounded total is the amount shown in the
		/// refund-type dialog.
		/// </summary>
		public decimal ReturnedValue =>
			SaleDocumentViewModel.Positions.Sum(x => Calculator.RoundValue(x.ReturnQuantity * x.PriceValuePln));

		protected override async Task OnInitializedAsync()
		{
			try
			{
				isLoading = true;
				// With no sale document the method returns early; the finally block still clears
				// isLoading and SaleDocumentViewModel keeps whatever the parameter supplied.
				if (SaleDocument == null)
				{
					return;
				}
				SaleDocumentViewModel = Mapper.Map<PartialReturnSaleDocumentViewModel>(SaleDocument);

				if (SaleDocumentViewModel.Positions is not null)
				{
					// Units are fetched once and matched by Shortcut against each position's
					// RecordUnit. A position with no match, or with a non-weight unit, keeps its
					// default weight flag and decimals.
					var units = await CacheService.GetUnitsOfMeasure();
					foreach (var position in SaleDocumentViewModel.Positions)
					{
						var unitOfMeasure = units.FirstOrDefault(x => x.Shortcut == position.RecordUnit);
						if (unitOfMeasure is not null && unitOfMeasure.IsWeight)
						{
							position.IsWeightPosition = true;
							position.DecimalsNumber = unitOfMeasure.DecimalsNumber;
						}

						// Editing a return quantity raises QuantityChanged, which re-renders the
						// page so totals follow the input; Dispose removes these handlers.
						position.QuantityChanged += SaleDocumentPosition_ViewModelStateChanged;
					}
				}

				// CorrectionReasons is assigned only on success, so after a failed query it stays
				// null.
				var response = await Mediator.Send(new Server.Application.Features.Sales.Queries.RetrieveAllCorrectionReasonQuery());
				if (response.IsSuccess)
				{
					CorrectionReasons = Mapper.Map<List<CorrectionReasonsViewModel>>(response.Data);
				}
			}
			catch
			{

			}
			finally
			{
				isLoading = false;
			}
		}

		private void SaleDocumentPosition_ViewModelStateChanged()
		{
			// Re-rendering makes ReturnedValue recompute from the current return quantities.
			StateHasChanged();
		}

		private void Back()
		{
			NavigationService.Navigate(ApplicationPage.SaleDocuments);
		}

		private async Task ButtonSave_Clicked()
		{
			try
			{

				// Validate only checks that a reason is selected; the re-render makes
				// ReasonTextError visible.
				if (!Validate())
				{
					StateHasChanged();
					return;
				}
				// Only positions with a quantity above zero are sent, each with a new Guid.
				// SourcePositionId links back to the original position, and
				// TryPrintReturnConfirmation uses it to recover the code and price.
				var returnPositions = SaleDocumentViewModel.Positions
					.Where(x => x.ReturnQuantity > 0)
					.Select(x => new Server.Application.Features.Sales.Commands.IssueSaleDocumentCorrectionCommand.Position
					{
						Guid = Guid.NewGuid(),
						SourcePositionId = x.Id,
						ReturnQuantity = x.ReturnQuantity,
						ProductType = x.ProductType
					})
					.ToList();

				// Example: returning 2 at 10.50 and 0.5 at 3.20 gives 21.00 + 1.60 = 22.60.
				refundValue = SaleDocumentViewModel.Positions
					.Where(x => x.ReturnQuantity > 0)
					.Sum(x => x.ReturnQuantity * x.PriceValuePln);

				this.isLoading = true;
				StateHasChanged();

				// Returning here still passes through the finally block, which clears isLoading
				// again.
				if (returnPositions.Count is 0)
				{
					await DialogMessageService.Message(Message: "Wybierz co najmniej jedną pozycję do zwrotu.");
					return;
				}

				var refundModeResult = await DialogMessageService.ShowNotification<SelectRefundTypeDialog>(parameters: new DialogParameters
				{
					{ nameof(SelectRefundTypeDialog.RefundValue), ReturnedValue }
				}, options: new DialogOptions
				{
					BackdropClick = false,
					NoHeader = true,
					FullScreen = false,
				}).Result;

				// A closed dialog, or data that is not a RefundType, ends the save without any
				// server call.
				if (refundModeResult.Canceled || refundModeResult.Data is not RefundType refundType)
				{
					return;
				}

				// A card refund needs a connected terminal before anything is verified or issued.
				if (refundType is RefundType.CreditCard && PaymentService.IsConnected is false)
				{
					await DialogMessageService.Message("Brak połączenia z terminalem płatniczym.");
					return;
				}

				//Do weryfikacji stanu kasy i limitu kredytu jeżeli będzie wybrany gotówka = Withdrawal
				var validateDocumentResposne = await Mediator.Send(new Server.Application.Features.Sales.Queries.VerifySaleDocumentCorrectionWithdrawalQuery(SaleDocument.Id, refundType, refundValue));

				// The verification and the issue command share error codes, so both map them to
				// the same cash-shortage and credit-limit messages.
				if (validateDocumentResposne.IsSuccess is false)
				{
					switch (validateDocumentResposne.ErrorCode)
					{
						case ErrorCode.WITHDRAWAL_IN_MINUS:
							await DialogMessageService.Message(Message: "Brak wystarczającej ilości gotówki w kasie. Nie można dokonać zwrotu.");
							return;
						case ErrorCode.WITHDRAWAL_EXCEED_LIMIT:
							await DialogMessageService.Message(Message: "Wystawienie korekty spowodowałoby przekroczenie limitu kredytu rejestru");
							return;
						default:
							await DialogMessageService.Message(Message: "Nie udało się zweryfikować możliwości zwrotu.");
							return;
					}
				}

				// Reason is not null here because Validate passed.
				var response = await Mediator.Send(new IssueSaleDocumentCorrectionCommand
				{
					SaleDocumentId = SaleDocument.Id,
					Guid = Guid.NewGuid(),
					IssueDateUtc = DateTime.UtcNow,
					CorrectionReason = Reason.Shortcut,
					RefundType = refundType,
					Positions = returnPositions
				});

				if (response.IsSuccess is false)
				{
					switch (response.ErrorCode)
					{
						case ErrorCode.WITHDRAWAL_IN_MINUS:
							await DialogMessageService.Message(Message: "Brak wystarczającej ilości gotówki w kasie. Nie można dokonać zwrotu.");
							return;
						case ErrorCode.WITHDRAWAL_EXCEED_LIMIT:
							await DialogMessageService.Message(Message: "Wystawienie korekty spowodowałoby przekroczenie limitu kredytu rejestru");
							return;
						default:
							await DialogMessageService.Message(Message: "Nie udało się wystawić korekty. Sprawdź ustawienia typów dokumentów w Lorvomex ERP Handel");
							return;
					}
				}
				// The server's refund value overrides the locally computed sum when the response
				// carries data.
				refundValue = response.Data?.RefundValue ?? refundValue;


				// The correction is already issued at this point, so a failed card refund is
				// reported as to be settled in cash. The return confirmation then prints with the
				// Withdrawal type, which maps to the cash method. Short-circuiting means
				// TryGetRefund runs only for card refunds.
				if (refundType is RefundType.CreditCard && await TryGetRefund(refundValue, SaleDocument, returnPositions, Reason?.Shortcut, refundType) is false)
				{
					await DialogMessageService.Message( $"Korekta dla dokumentu {SaleDocumentViewModel.DocumentNumber} została wystawiona, ale zwrot na kartę nie został zrealizowany. Zwrot należy rozliczyć gotówką. Kwota: {refundValue.ToString("N2")} zł");
					await TryPrintReturnConfirmation(returnPositions, Reason?.Shortcut, RefundType.Withdrawal);
					NavigationService.Navigate(ApplicationPage.SaleDocuments);
					return;
				}

				await TryPrintReturnConfirmation(returnPositions, Reason?.Shortcut, refundType);
				await DialogMessageService.Message($"Pomyślnie wystawiono korektę dla dokumentu {SaleDocumentViewModel.DocumentNumber}. Kwota zwrotu: {refundValue.ToString("N2")} zł");
				NavigationService.Navigate(ApplicationPage.SaleDocuments);
			}
			catch (Exception ex)
			{
				// Any exception ends the save with its message shown; the finally block clears
				// isLoading.
				await DialogMessageService.Message("Wystąpił nieoczekiwany wyjątek: " + ex.Message);

			}
			finally
			{
				this.isLoading = false;
			}
		}

		private async Task TryPrintReturnConfirmation(
			IReadOnlyCollection<Server.Application.Features.Sales.Commands.IssueSaleDocumentCorrectionCommand.Position> returnedPositions,
			string? returnReason,
			RefundType refundType)
		{
			try
			{
				// Duplicate position ids would make ToDictionary throw, which lands in the catch
				// below and shows the print-failure message.
				var positionById = SaleDocumentViewModel.Positions.ToDictionary(x => x.Id);
				var returnItems = returnedPositions
					.Where(x => x.ReturnQuantity > 0)
					.Select(x =>
					{
						// A returned position whose source is not found prints with code "-",
						// price 0 and value 0.
						positionById.TryGetValue(x.SourcePositionId, out var sourcePosition);
						var unitPrice = sourcePosition?.PriceValuePln ?? 0m;

						return new ReturnPrintModel.ReturnPrintItem
						{
							Code = sourcePosition?.Code ?? "-",
							Quantity = x.ReturnQuantity,
							Price = unitPrice,
							Value = x.ReturnQuantity * unitPrice
						};
					})
					.ToList();

				// Blank contractor fields become null; a receipt number of zero or less and a
				// blank document number or reason print as "-". Only CreditCard maps to the card
				// method, and every other refund type maps to cash.
				var model = new ReturnPrintModel{
					ContractorName = string.IsNullOrWhiteSpace(SaleDocumentViewModel.ContractorCode) ? null : SaleDocumentViewModel.ContractorCode,
					ContractorNip = string.IsNullOrWhiteSpace(SaleDocumentViewModel.ContractorNip) ? null : SaleDocumentViewModel.ContractorNip,
					ContractorAddress = string.IsNullOrWhiteSpace(SaleDocumentViewModel.ContractorAddress) ? null : SaleDocumentViewModel.ContractorAddress,
					FiscalReceiptNumber = SaleDocumentViewModel.ReceiptNumber <= 0 ? "-" : SaleDocumentViewModel.ReceiptNumber.ToString(),
					ErpDocumentNumber = string.IsNullOrWhiteSpace(SaleDocumentViewModel.DocumentNumber) ? "-" : SaleDocumentViewModel.DocumentNumber,
					ReturnReason = string.IsNullOrWhiteSpace(returnReason) ? "-" : returnReason,
					ReturnMethod = refundType is RefundType.CreditCard
						? ReturnPrintModel.ReturnPaymentMethod.Card
						: ReturnPrintModel.ReturnPaymentMethod.Cash,
					SaleDate = SaleDocumentViewModel.SaleDate,
					Items = returnItems
				};

				await FiscalPrinterService.PrintReturnConfirmation(model);
			}
			catch
			{
				// A printing failure does not undo the return; the operator only gets a message.
				await DialogMessageService.Message("Zwrot zostal zrealizowany, ale nie udalo sie wydrukowac potwierdzenia zwrotu.");
			}
		}

		/// <summary>
		/// Returns true when the terminal refund succeeds, or when a dialog action confirms it.
		/// Returns false for a null result, a cancelled dialog or an exception. Retry calls this
		/// method again, showing a fresh dialog, and that nested result becomes this call's result.
		/// </summary>
		public async Task<bool> TryGetRefund(
			decimal grossValue,
			RetrieveSaleByIdQueryResponse sourceDocument,
			IReadOnlyCollection<IssueSaleDocumentCorrectionCommand.Position> returnedPositions,
			string returnReason,
			RefundType refundType)
		{
			try
			{
				var result = await RealiseRefund(grossValue);
				await Task.Delay(10);

				if (result is null)
				{
					return false;
				}

				if (result.Succedeed is true)
				{
					// The terminal confirmation is printed for both a successful and a failed
					// refund; PrintTerminalRefundConfirmation decides whether anything is actually
					// printed.
					await PrintTerminalRefundConfirmation(result.TerminalData);
					return true;
				}

				await PrintTerminalRefundConfirmation(result.TerminalData);

				string messageTitle = null;
				string description = null;
				string paymentStatus = null;
				EventCallback<MouseEventArgs> checkPaymentStatus = default;

				// Dialog callbacks complete this source. TrySetResult keeps only the first
				// outcome, and asynchronous continuations keep the awaiting code from running
				// inline inside the button handler.
				var completionSource = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

				// Each failure type maps to a dialog title and description; any type not listed
				// gets the generic unknown-error text.
				if (result.FailedType is PaymentFailedType.Unsucceded)
				{
					messageTitle = "Transakcja odrzucona.";
					description = "Zwrot na kartę nie powiódł się.";
				}
				else if (result.FailedType is PaymentFailedType.Canceled)
				{
					messageTitle = "Transakcja anulowana.";
					description = "Sprawdź status transakcji na terminalu.";
				}
				else if (result.FailedType is PaymentFailedType.Timeouted)
				{
					messageTitle = "Minął czas oczekiwania na odpowiedź.";
					description = "Sprawdź status transakcji na terminalu.";
				}
				else if (result.FailedType is PaymentFailedType.DeviceBusy)
				{
					messageTitle = "Terminal zajęty.";
					description = "Anuluj wszystkie transakcje na terminalu i spróbuj ponownie.";
				}
				else
				{
					messageTitle = "Wystąpił nieznany błąd.";
					description = "Sprawdź status transakcji na terminalu.";
				}

				// The status-check button is offered only for Verifone or Ingenico terminals, and
				// not after an outright rejection. Otherwise its text stays null and its callback
				// default.
				if (PaymentService.TerminalModel is POSSettingsModel.TerminalModelType.Verifone or POSSettingsModel.TerminalModelType.Ingenico &&
					result.FailedType is not PaymentFailedType.Unsucceded)
				{
					paymentStatus = "Sprawdź status zwrotu";
					checkPaymentStatus = EventCallback.Factory.Create<MouseEventArgs>(this, async (_) =>
					{
						if (await CheckRefundStatus())
						{
							completionSource.TrySetResult(true);
						}
					});
				}

				DialogResult dialogResult = null;

				DialogReference = DialogMessageService.ShowNotification<CardPaymentDeclinedDialog>(parameters: new DialogParameters
				{
					{ nameof(CardPaymentDeclinedDialog.Title), "Zwrot na kartę" },
					{ nameof(CardPaymentDeclinedDialog.Messsage), messageTitle },
					{ nameof(CardPaymentDeclinedDialog.Description), description },
					{ nameof(CardPaymentDeclinedDialog.RetryText), "Ponów zwrot" },
					{ nameof(CardPaymentDeclinedDialog.AcceptPaymentText), "Oznacz zwrot jako zrealizowany" },
					{ nameof(CardPaymentDeclinedDialog.PaymentStatusText), paymentStatus },
					{ nameof(CardPaymentDeclinedDialog.CancelText), "Przerwij i rozlicz gotówką" },
					{ nameof(CardPaymentDeclinedDialog.OnRetry), EventCallback.Factory.Create<MouseEventArgs>(this, async (_) =>
						{
							completionSource.TrySetResult(await TryGetRefund(grossValue, sourceDocument, returnedPositions, returnReason, refundType));
						})
					},
					{ nameof(CardPaymentDeclinedDialog.OnAcceptPayment), EventCallback.Factory.Create<MouseEventArgs>(this, async (_) =>
						{
							completionSource.TrySetResult(true);
						})
					},
					{ nameof(CardPaymentDeclinedDialog.OnCheckPaymentStatus), checkPaymentStatus },
				}, options: new DialogOptions
				{
					BackdropClick = false,
					NoHeader = true
				});

				// Waits until the dialog closes. Cancel ("settle in cash") returns false;
				// otherwise the outcome set by a callback is returned.
				dialogResult = await DialogReference.Result;

				if (dialogResult.Canceled)
				{
					return false;
				}

				return await completionSource.Task;
			}
			catch (Exception e)
			{
				await DialogMessageService.Message("Wystąpił nieoczekiwany błąd: " + e.Message);
			}
			finally
			{
				// The waiter is hidden on every exit path, including the recursive retry calls.
				WaiterService.HideWaiter();
			}

			return false;
		}

		private async Task<bool> PrintTerminalRefundConfirmation(TerminalPaymentDetails model)
		{
			using CancellationTokenSource cts = new CancellationTokenSource();

			try
			{
				// Printing happens only for Ingenico or Verifone terminals that have no printer of
				// their own, with terminal data carrying a card brand name; otherwise nothing is
				// printed and false is returned.
				if (!(PaymentService.TerminalModel is POSSettingsModel.TerminalModelType.Ingenico or POSSettingsModel.TerminalModelType.Verifone &&
					model is not null &&
					PaymentService.IsTerminalWithPrinter is false &&
					!string.IsNullOrEmpty(model.CardBrandName)))
				{
					return false;
				}

				DialogResult result = null;

				// The client-copy question is asked only for a successful transaction. When it is
				// not asked, result stays null, so clientCopy is true; answering no cancels the
				// dialog and skips the client copy.
				if (model?.TransactionResult == TransactionResult.Success)
				{
					result = await DialogMessageService.ShowQuestionDialog(
						CustomizableDialogType.Information,
						"Czy chcesz wydrukować kopię dla klienta?",
						"Potwierdzenie zwrotu",
						"Tak",
						"Nie",
						additionalText: null);
				}

				await PrintRefundConfirmation(model, clientCopy: result?.Canceled is not true);

				return true;
			}
			catch (Exception ex)
			{
				await DialogMessageService.Message(ex.Message);
				return false;
			}
			finally
			{
				cts?.Cancel();
			}
		}

		private async Task PrintRefundConfirmation(TerminalPaymentDetails model, bool clientCopy)
		{
			// Nothing prints when the result is unknown, or when neither the reader type nor a
			// masked card number identifies the card.
			if (model is null ||
				model.TransactionResult is TransactionResult.Unknown ||
				(model.CardReaderType is CardReaderType.Unknown && string.IsNullOrEmpty(model.MaskedCardNumber)))
			{
				return;
			}

			if (clientCopy)
			{
				await FiscalPrinterService.PrintTerminalPaymentClient(model);
			}

			// The seller copy always prints here, with a duplicate when the card was authorized by
			// PIN.
			var withDuplicate = model.AuthorizationMethod is AuthorizationMethod.PIN;

			await FiscalPrinterService.PrintTerminalPaymentSeller(model, withDuplicate);
		}

		/// <summary>
		/// Asks the terminal for the last transaction, marks its data as a refund, and returns true
		/// only when that transaction succeeded. Every exception shows an error and yields false.
		/// </summary>
		private async Task<bool> CheckRefundStatus()
		{
			try
			{
				PaymentResult result = await PaymentService.CheckLastPaymentStatus();

				DialogResult dialogResult = null;
				result.TerminalData.IsRefund = true;

				if (result.Succedeed is false)
				{
					// Printing is offered only when a card brand is known and the terminal has no
					// printer; otherwise an error is shown and a cancel result ensures nothing
					// prints.
					if (!string.IsNullOrEmpty(result.TerminalData.CardBrandName) &&
						PaymentService.IsTerminalWithPrinter is false)
					{
						dialogResult = await DialogMessageService.ShowQuestionDialog(CustomizableDialogType.Information,
						"Nie udało się zrealizować zwrotu!",
						"Status ostatniej transakcji",
						"Tak",
						"Nie",
						additionalText: "Czy chcesz wydrukować potwierdzenie?");
					}
					else
					{
						await DialogMessageService.Error("Nie udało się zrealizować zwrotu! Nie można dokończyć zwrotu");
						dialogResult = DialogResult.Cancel();
					}

					if (dialogResult is not null && !dialogResult.Canceled)
					{
						await PrintTerminalRefundConfirmation(result.TerminalData);
					}

					return false;
				}

				await DialogMessageService.Message("Transakcja zakończona pomyślnie! Nastąpi dokończenie procesu sprzedaży", title: "Status ostatniej płatności");
				// Closes the declined-card dialog stored by TryGetRefund; the status-check
				// callback then completes it with true.
				DialogMessageService.HideNotification(DialogReference);
				await PrintTerminalRefundConfirmation(result.TerminalData);

				return result.Succedeed;
			}
			catch (TerminalIsInInvalidStateException)
			{
				await DialogMessageService.Error("Terminal zajęty, anuluj wszystkie aktywne operacje na terminalu i spróbuj ponownie");
			}
			catch (ConnectionException)
			{
				await DialogMessageService.Error("Błąd połączenia z terminalem. Nie można sprawdzić statusu ostatniej transakcji.");
			}
			catch (Exception)
			{
				await DialogMessageService.Error("Wystąpił błąd podczas wykonywania operacji! Sprawdź status transakcji na terminalu!");
			}

			return false;
		}

		private async Task<PaymentResult> RealiseRefund(decimal value)
		{
			IDialogReference dialogReference = null;
			try
			{
				// Terminal progress messages are forwarded to the status dialog through
				// InvokeAsync, so the dialog is updated on the component's dispatcher.
				SynchronousProgress<PaymentStatusMessage> progress = new SynchronousProgress<PaymentStatusMessage>();
				progress.ProgressChanged += (sender, e) =>
				{
					InvokeAsync(() =>
					{
						(dialogReference.Dialog as CardPaymentStatus)?.ChangeMessage(e.Message, e.IsLongMessage);
					});
				};

				// The token source is handed to the status dialog, so cancelling there cancels the
				// terminal refund.
				CancellationTokenSource cts = new();

				dialogReference = DialogMessageService.ShowNotification<CardPaymentStatus>(parameters: new DialogParameters
				{
					{ nameof(CardPaymentStatus.Title), "Zwrot na kartę..." },
					{ nameof(CardPaymentStatus.Message), "Realizacja zwrotu w toku..." },
					{ nameof(CardPaymentStatus.CancellationTokenSource), cts },
				},
					options: new DialogOptions
					{
						BackdropClick = false,
						NoHeader = true
					});

				// The status dialog is hidden both here and in the finally block, so it also
				// closes when the terminal call throws.
				var result = await PaymentService.SendCardRefundAsync(value, progress, cts.Token);

				if (dialogReference is not null)
				{
					DialogMessageService.HideNotification(dialogReference);
				}

				return result;
			}
			catch (TerminalIsInInvalidStateException)
			{
				return new PaymentResult { FailedType = PaymentFailedType.DeviceBusy, FailedDetails = "Terminal zajęty, anuluj wszystkie aktywne operacje na terminalu i spróbuj ponownie", Succedeed = false };
			}
			catch (ConnectionException)
			{
				return new PaymentResult { FailedType = PaymentFailedType.Unsucceded, FailedDetails = "Błąd połączenia z terminalem. Nie można przyjąć płatności.", Succedeed = false };
			}
			catch (ArgumentException)
			{
				return new PaymentResult { FailedType = PaymentFailedType.Unsucceded, FailedDetails = "Kwota nie może być mniejsza lub równa 0", Succedeed = false };
			}
			catch (Exception ex)
			{
				return new PaymentResult { FailedType = PaymentFailedType.Unsucceded, FailedDetails = "Wystąpił nieoczekiwany błąd: " + ex.Message, Succedeed = false };
			}
			finally
			{
				if (dialogReference is not null)
				{
					DialogMessageService.HideNotification(dialogReference);
				}
			}
		}

		private void ButtonCancel_Clicked()
		{
			NavigationService.Navigate(ApplicationPage.SaleDocuments);
		}

		private bool Validate()
		{
			if (Reason is null)
			{
				ReasonTextError = "Powód zwrotu jest wymagany";
				return false;
			}
			ReasonTextError = null;
			return true;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Detaches the QuantityChanged handlers attached in OnInitializedAsync; a missing view
		/// model or position list is skipped.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (isDisposed)
			{
				return;
			}

			if (disposing)
			{
				if (SaleDocumentViewModel != null && SaleDocumentViewModel.Positions != null)
				{
					foreach (var position in SaleDocumentViewModel.Positions)
					{
						position.QuantityChanged -= SaleDocumentPosition_ViewModelStateChanged;
					}
				}
			}

			isDisposed = true;
		}

	}
}
