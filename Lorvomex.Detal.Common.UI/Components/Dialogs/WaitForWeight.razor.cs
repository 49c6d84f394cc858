/*
 * Shows a dialog that waits for the scale to report a stable weight, then closes with that weight
 * as its result. OnInitializedAsync runs the wait through the scale service, using the token from
 * the CancellationTokenSource parameter. A handler subscribed after the first render copies each
 * successful live reading into the protected properties, so the readout keeps refreshing. The
 * Cancel button cancels that same token source and cancels the dialog. The caller must supply the
 * token source, and Dispose detaches the reading handler.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using MudBlazor;
using Lorvomex.Detal.Common.Infrastructure.Interfaces;
using FluentValidation;
using MediatR;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Common.Application.Interfaces;

namespace Lorvomex.Detal.Common.UI.Components.Dialogs;

public class WaitForWeight : ComponentBase, IDisposable
{
	/// <summary>
	/// Shared with the caller, so cancelling it from either side ends the pending WaitUntilStable
	/// call.
	/// </summary>
	[Parameter]
	public CancellationTokenSource CancellationTokenSource { get; set; } = null!;

	[CascadingParameter]
	public MudDialogInstance MudDialog { get; set; } = null!;

	[Inject]
	public IDetalScaleService ScaleService { get; set; } = null!;


	[Inject]
	public ILogger<WaitForWeight> Logger { get; set; } = null!;

	/// <summary>
	/// Live readout state, written only by ScaleService_WeightRecived and read by the render
	/// methods; Weight stays null until the first successful reading.
	/// </summary>
	protected decimal? Weight { get; set; }
	protected bool IsStable { get; set; }
	protected bool IsZero { get; set; }
	protected bool IsNet { get; set; }
	protected bool IsOverweight {  get; set; }
	protected bool IsUnderweight { get; set; }

	protected override async Task OnInitializedAsync()
	{
		// Awaiting here makes the method yield, so Blazor renders the dialog before the possibly
		// long wait starts.
		await Task.Delay(10);
		try
		{
			// The returned weight is passed to Close as the dialog result; the delay of 400 is
			// handed to the scale service unchanged.
			var weight = await ScaleService.WaitUntilStable(CancellationTokenSource.Token, delay: 400);
			MudDialog.Close(weight);
		}
		catch (TaskCanceledException)
		{
			// Nic nie rób - anulowanie jest oczekiwane.
		}
		catch (Exception ex)
		{
			// Any failure other than cancellation is logged and reported to the user, and the
			// dialog is then cancelled, so the caller receives a cancelled result instead of a
			// weight.
			Logger.LogError(ex, "Błąd podczas stabilizacji wagi");

			await DialogMessageService.Message("Błąd podczas stabilizacji wagi, prawdopodobnie utracono połączenie.")!;
			MudDialog.Cancel();
		}
	}

	[Inject]
	private IReceiptQueueService ReceiptQueue { get; set; } = null!;

	[Inject]
	private IOSKService OSKService { get; set; } = null!;

	[Inject]
	private INavigationService NavigationService { get; set; } = null!;

	[Inject]
	private IWaiterService WaiterService { get; set; } = null!;

	[Inject]
	private IDialogMessageService DialogMessageService { get; set; } = null!;

	[Inject]
	private IMediator Mediator { get; set; } = null!;

	[Inject]
	private IBarcodeScannerService BarcodeScanner { get; set; } = null!;

	[Inject]
	private IWebApplicationStyleSupplier StyleSupplier { get; set; } = null!;

	protected override void OnAfterRender(bool firstRender)
	{
		// Subscribing only on the first render stops the handler from being attached again on
		// every re-render.
		if (!firstRender)
		{
			return;
		}


		ScaleService.WeightRecived += ScaleService_WeightRecived;
	}

	private void ScaleService_WeightRecived(zaltelin.Scale.Services.WeightResult obj)
	{
		// Failed readings are ignored, so the display keeps the last successful values rather than
		// blanking.
		if (obj.IsSucced)
		{
			Weight = obj.Weight;
			IsStable = obj.Stable;
			IsZero = obj.Zero;
			IsNet = obj.Net;
			IsOverweight = obj.Overweight;
			IsUnderweight = obj.Underweight;
			// Needed because the change comes from a scale event rather than a Blazor UI event, so
			// nothing else would trigger a re-render.
			StateHasChanged();
		}

	}
	public void CancelTransaction()
	{
		// Cancelling first ends the pending wait; if that wait ends with TaskCanceledException,
		// OnInitializedAsync ignores it, and the dialog is closed only by the following call.
		CancellationTokenSource.Cancel(); // Dodajemy anulowanie tokenu
		MudDialog.Cancel();
	}

	public void Dispose()
	{
		// Detaches the handler so the scale service stops calling StateHasChanged on a disposed
		// component.
		ScaleService.WeightRecived -= ScaleService_WeightRecived;
	}

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "div");
		builder.OpenComponent<MudItem>(1);
		builder.AddComponentParameter(2, "Class", "main-container");
		builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(container =>
		{
			container.OpenComponent<MudDialog>(10);
			container.AddComponentParameter(11, "DialogContent", (RenderFragment)RenderDialogContent);
			container.AddComponentParameter(12, "DialogActions", (RenderFragment)RenderDialogActions);
			container.CloseComponent();
		}));
		builder.CloseComponent();
		builder.CloseElement();
	}

	private void RenderDialogContent(RenderTreeBuilder builder)
	{
		builder.OpenComponent<MudItem>(20);
		builder.AddComponentParameter(21, "ChildContent", (RenderFragment)RenderStatus);
		builder.CloseComponent();

		builder.OpenComponent<MudItem>(30);
		builder.AddComponentParameter(31, "ChildContent", (RenderFragment)RenderReadout);
		builder.CloseComponent();
	}

	private void RenderStatus(RenderTreeBuilder builder)
	{
		// A null weight, or one at or below zero, shows the prompt to place goods on the scale.
		// For example, 0.000 shows that prompt, while 1.250 shows the message that stabilisation
		// is awaited.
		var status = Weight.HasValue && Weight.Value > 0
			? "Oczekiwanie na stabilizację"
			: "Połóż towar na wadze";
		RenderText(builder, 40, "info-text", Color.Primary, status);

		// Overweight takes precedence when both flags are set; when neither is set, an empty item
		// with class spacer is rendered in their place.
		if (IsOverweight)
		{
			RenderText(builder, 50, "error-text", Color.Error, "UWAGA: Waga przeciążona");
		}
		else if (IsUnderweight)
		{
			RenderText(builder, 60, "error-text", Color.Error, "UWAGA: Waga niedociążona");
		}
		else
		{
			builder.OpenComponent<MudItem>(70);
			builder.AddComponentParameter(71, "Class", "spacer");
			builder.CloseComponent();
		}
	}

	private void RenderReadout(RenderTreeBuilder builder)
	{
		builder.OpenComponent<MudGrid>(80);
		builder.AddComponentParameter(81, "ChildContent", (RenderFragment)(grid =>
		{
			// Formatted to three decimals in the current culture, so 1.2 becomes "1.200 kg";
			// before any reading the text is "--- kg".
			var weightText = Weight.HasValue ? Weight.Value.ToString("0.000") : "---";
			// Cell widths 6+2+2+2 fill the 12 columns of the MudBlazor grid; each flag cell shows
			// "0", "S" or "Net" only while its matching flag is set.
			RenderReadoutCell(grid, 90, 6, weightText + " kg");
			RenderReadoutCell(grid, 100, 2, IsZero ? "0" : "");
			RenderReadoutCell(grid, 110, 2, IsStable ? "S" : "");
			RenderReadoutCell(grid, 120, 2, IsNet ? "Net" : "");
		}));
		builder.CloseComponent();
	}

	private static void RenderReadoutCell(RenderTreeBuilder builder, int sequence, int width, string text)
	{
		builder.OpenComponent<MudItem>(sequence);
		// Uses sequence+1 and sequence+2, so callers space cell sequences by 10 to keep them
		// distinct within the grid fragment.
		builder.AddComponentParameter(sequence + 1, "xs", width);
		builder.AddComponentParameter(sequence + 2, "ChildContent", (RenderFragment)(cell => RenderText(cell, 0, null, Color.Primary, text)));
		builder.CloseComponent();
	}

	private void RenderDialogActions(RenderTreeBuilder builder)
	{
		builder.OpenComponent<MudItem>(200);
		builder.AddComponentParameter(201, "ChildContent", (RenderFragment)(actions =>
		{
			actions.OpenComponent<MudButton>(210);
			actions.AddComponentParameter(211, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelTransaction));
			actions.AddComponentParameter(212, "Class", "cancel-button");
			actions.AddComponentParameter(213, "Variant", Variant.Outlined);
			actions.AddComponentParameter(214, "Color", Color.Primary);
			actions.AddComponentParameter(215, "ChildContent", (RenderFragment)(button => RenderText(button, 0, null, null, "Anuluj")));
			actions.CloseComponent();
		}));
		builder.CloseComponent();
	}

	/// <summary>
	/// Adds Class and Color only when supplied, leaving the MudText defaults otherwise. It uses
	/// sequence through sequence+3, which is why callers step their sequences by 10.
	/// </summary>
	private static void RenderText(RenderTreeBuilder builder, int sequence, string? cssClass, Color? color, string text)
	{
		builder.OpenComponent<MudText>(sequence);
		if (cssClass != null)
		{
			builder.AddComponentParameter(sequence + 1, "Class", cssClass);
		}
		if (color.HasValue)
		{
			builder.AddComponentParameter(sequence + 2, "Color", color.Value);
		}
		builder.AddComponentParameter(sequence + 3, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
		builder.CloseComponent();
	}
}
