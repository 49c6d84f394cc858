/*
 * Dialog that returns the chosen payment option, BLIK or card, as its Ok result, or cancels; each
 * action closes the cascaded dialog, then hides the waiter.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Lorvomex.Detal.Common.UI.Models;

namespace Lorvomex.Detal.Common.UI.Components.Dialogs;

public partial class SelectCardPaymentOptionDialog : ComponentBase
{
	[Parameter] public decimal ValueGross { get; set; }
	[Parameter] public string Title { get; set; }
	[CascadingParameter] public MudDialogInstance MudDialog { get; set; }

	protected override void OnParametersSet()
	{
		base.OnParametersSet();

		// A null or empty Title from the caller falls back to the default text.
		if (string.IsNullOrEmpty(Title))
		{
			Title = "Potwierdź wysłanie płatności";
		}
	}

	/// <summary>
	/// Cancelling gives a cancelled result, so callers get no PaymentOption.
	/// </summary>
	public void CancelTransaction()
	{
		MudDialog.Cancel();
		WaiterService.HideWaiter();
		StateHasChanged();
	}
	public void SendBlikTransaction()
	{
		MudDialog.Close(DialogResult.Ok(PaymentOption.Blik));
		WaiterService.HideWaiter();
		StateHasChanged();
	}

	public void SendCardTransaction()
	{
		MudDialog.Close(DialogResult.Ok(PaymentOption.Card));
		WaiterService.HideWaiter();
		StateHasChanged();
	}
}
