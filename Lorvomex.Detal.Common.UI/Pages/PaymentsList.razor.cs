/*
 * Shows today's payments and per-register cash balances and lets the user record a new payment
 * through a dialog. Two MediatR queries for the current date fill the Payments and Balances lists,
 * which the page rebuilds from scratch on each load. OnInitializedAsync checks the cash-register
 * permission before the first load. A confirmed payment dialog opens the fiscal printer's drawer
 * and then reloads both lists so the new entry appears.
 */
using static Lorvomex.Detal.Common.UI.Components.Dialogs.PaymentsDialog;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.UI.Components.Dialogs;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Common.UI.Models;
using Lorvomex.Detal.Common.UI.ViewModels;
using Lorvomex.Detal.Server.Application.Features.Payments.Queries;
using Lorvomex.Detal.Server.Application.Features.Payments.Responses;
using Lorvomex.Detal.Server.Shared.WellKnown;
using MediatR;
using Lorvomex.Detal.Common.UI.Icons;

namespace Lorvomex.Detal.Common.UI.Pages;

public partial class PaymentsList
{
	/// <summary>
	/// One row of the balances table; a row with OnlyChashflows set carries only deposit and
	/// withdrawal sums, and its opening and closing values are zero.
	/// </summary>
	public class BalancesViewModel
	{
		public BalancesViewModel(decimal deposits, decimal withdrawals, decimal openingValue, decimal closingValue, string? text = null, bool onlyChashflows = false)
		{
			Deposits = deposits;
			Withdrawals = withdrawals;
			OpeningValue = openingValue;
			ClosingValue = closingValue;
			Text = text;
			OnlyChashflows = onlyChashflows;
		}

		public decimal Deposits { get; set; }

		public decimal Withdrawals { get; set; }

		public decimal OpeningValue { get; set; }
		public decimal ClosingValue { get; set; }

		public string? Text { get; set; }
		public bool OnlyChashflows { get; set; }

	}

	[Inject]
	private IReceiptQueueService ReceiptQueue { get; set; } = default!;
	[Inject]
	private IOSKService OSKService { get; set; } = default!;
	[Inject]
	private INavigationService NavigationService { get; set; } = default!;
	[Inject]
	private IWaiterService WaiterService { get; set; } = default!;
	[Inject]
	private IDialogMessageService DialogMessageService { get; set; } = default!;
	[Inject]
	private IMediator Mediator { get; set; } = default!;
	[Inject]
	private IFiscalPrinterService FiscalPrinterService { get; set; } = default!;

	[Inject]
	private IBarcodeScannerService BarcodeScanner { get; set; } = default!;
	[Inject]
	private IWebApplicationStyleSupplier StyleSupplier { get; set; } = default!;
	[Inject]
	private ICurrentUserPermission CurrentUserPermission { get; set; } = default!;

	/// <summary>
	/// Set once during initialization from the current user's permission and not refreshed on
	/// reload.
	/// </summary>
	private bool canViewCashRegisterStatus;
	private List<PaymentViewModel> Payments { get; } = new List<PaymentViewModel>();
	private List<BalancesViewModel> Balances { get; } = new List<BalancesViewModel>();

	private bool IsLoading { get; set; }

	protected override async Task OnInitializedAsync()
	{
		canViewCashRegisterStatus = await CurrentUserPermission.HasAccessAsync(Permission.ViewCashRegisterStatus);
		await loadData();
	}

	private async Task loadData()
	{
		try
		{
			// Both lists are cleared before querying, so a failed query leaves its list empty
			// rather than showing stale rows.
			IsLoading = true;
			Payments.Clear();
			Balances.Clear();

			var response = await Mediator.Send(new RetrievePaymentsByDateQuery(DateTime.Now));

			if (response.IsSuccess)
			{
				if (response.Data?.Payments != null)
				{
					// Rows are numbered from 1 in the order the query returns them.
					int i = 1;
					foreach (var item in response.Data.Payments)
					{
						Payments.Add(new PaymentViewModel { No = i++, Contractor = item.Contractor, Code = item.Code, Value = item.PaymentValue, Date = item.CreatedAt, Type = item.PaymentType });
					}
				}
			}

			var cashBalanceResponse = await Mediator.Send(new RetrieveCashBalanceByDateQuery(DateTime.Now));

			if (cashBalanceResponse.IsSuccess)
			{
				// With several registers, a "RAZEM" total row comes first, then one named row per
				// register; for example, deposits of 100 and 50 give a total row of 150 with
				// opening and closing values of 0.
				if (cashBalanceResponse.Data.CashBalances.Count > 1)
				{
					AddData(cashBalanceResponse.Data.CashBalances.Sum(x => x.Deposits), cashBalanceResponse.Data.CashBalances.Sum(x => x.Withdrawals), 0, 0, "RAZEM", true);
					foreach (var item in cashBalanceResponse.Data.CashBalances)
					{
						AddData(item.Deposits, item.Withdrawals, item.OpeningValue, item.ClosingValue, item.RegistryName);
					}
				}
				else if (cashBalanceResponse.Data.CashBalances.Count == 1)
				{
					var firstCashBalance = cashBalanceResponse.Data.CashBalances.Take(1);
					foreach (var item in firstCashBalance)
					{
						AddData(item.Deposits, item.Withdrawals, item.OpeningValue, item.ClosingValue);
					}
				}
			}
		}
		finally
		{
			// Runs even when a query throws, so the loading state cannot stay stuck on.
			IsLoading = false;
		}
	}

	private void AddData(decimal deposits, decimal withdrawals, decimal openingValue, decimal closingValue, string? text = null, bool onlyChashflows = false)
			=> Balances.Add(new BalancesViewModel(deposits, withdrawals, openingValue, closingValue, text, onlyChashflows));

	private void Back()
	{
		NavigationService.Navigate(ApplicationPage.CardIndex);
	}

	private async Task Payment(OperationType type)
	{
		// Full-screen with backdrop clicks disabled, so the dialog closes only through its own
		// actions; the chosen operation type is passed in as its Type parameter.
		var result = await DialogMessageService.ShowNotification<PaymentsDialog>(null, options: new DialogOptions
		{
			BackdropClick = false,
			NoHeader = true,
			FullScreen = true
		}, parameters: new DialogParameters<PaymentsDialog> { { @x => @x.Type, type } }).Result;
		if (result.Canceled)
			return;

		// The drawer opens before the reload, so it opens even if reloading later fails.
		await FiscalPrinterService.OpenDrawer();
		await loadData();
	}
}
