/*
 * Lets the user choose how a return proceeds. Each handler ends the cascaded dialog, either by
 * cancelling or by closing with an Ok result that carries the Partial or Full return kind, then
 * hides the shared waiter and re-renders.
 */
using MudBlazor;

namespace Lorvomex.Detal.Common.UI.Components.Dialogs;

public partial class SelectReturnKindDialog : ComponentBase, IDisposable
{
	[Inject] private IWaiterService WaiterService { get; set; } = null!;
	private bool isDisposed;
	[CascadingParameter] public MudDialogInstance MudDialog { get; set; }

	public void CancelReturn()
	{
		MudDialog.Cancel();
		WaiterService.HideWaiter();
		this.StateHasChanged();
	}

	public void PartialReturn()
	{
		MudDialog.Close(DialogResult.Ok(Server.Shared.WellKnown.AppEnums.ReturnKind.Partial));
		WaiterService.HideWaiter();
		this.StateHasChanged();
	}
	public void FullReturn()
	{
		MudDialog.Close(DialogResult.Ok(Server.Shared.WellKnown.AppEnums.ReturnKind.Full));
		WaiterService.HideWaiter();
		this.StateHasChanged();
	}

	protected virtual void Dispose(bool disposing)
	{
		if (isDisposed)
		{
			return;
		}

		// Disposal only sets this flag, so a repeated Dispose call returns early at the check
		// above.
		isDisposed = true;
	}

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}
}
