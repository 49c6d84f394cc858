/*
 * Code-behind for a settings page that reads and writes the company's category photo quality
 * setting through the mediator and opens the printer, POS and scale settings dialogs. On
 * initialization the stored integer for that setting is loaded into PhotoQuality. Changing the
 * selection writes the new value back under the same guid. Log upload asks for confirmation, sends
 * an upload command and reports the bundle id or an error, with IsUploadingLogs preventing
 * overlapping runs.
 */
using Lorvomex.Detal.Common.UI.Components.Dialogs;
using Lorvomex.Detal.Common.Application.Features.Diagnostics.Commands;
using Lorvomex.Detal.Common.Application.Features.Settings.Commands;
using Lorvomex.Detal.Common.Application.Features.Settings.Queries;
using Lorvomex.Detal.Common.Application.Features.Settings.Responses;

namespace Lorvomex.Detal.Common.UI.Pages;

public partial class Settings
{
	[Inject]
	public ICurrentCompanyService CurrentCompanyService { get; set; } = null!;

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

	private PhotoQuality PhotoQuality { get; set; }
	private bool IsUploadingLogs { get; set; }

	protected override async Task OnInitializedAsync()
	{
		// CompanyId!.Value throws InvalidOperationException if no current company is set, so the
		// page expects one before it loads.
		IResult<RetrieveSettingQueryResponse> getCategoryPhotoQualitySetting = await Mediator.Send(new RetrieveSettingByCompanyAndGuidQuery
		{
			CompanyId = CurrentCompanyService.CompanyId!.Value,
			Guid = ClientSetting.CATEGORY_PHOTO_QUALITY
		});
		// If the query fails or carries no integer, PhotoQuality keeps its default enum value 0.
		if (getCategoryPhotoQualitySetting.IsSuccess)
		{
			if (getCategoryPhotoQualitySetting.Data.ValueInt.HasValue)
			{
				// The integer is cast straight to the enum, so a stored number with no matching
				// member is kept as is.
				PhotoQuality = (PhotoQuality)getCategoryPhotoQualitySetting.Data.ValueInt.Value;
			}
		}
	}

	private void OnEditFiscalPrinterSettings()
	{
		// BackdropClick = false means clicking outside does not close the dialog, so it closes
		// only from inside.
		DialogMessageService.ShowNotification<EditFiscalPrinterSettings>(null,
		new DialogParameters(), new DialogOptions()
		{
			BackdropClick = false,
			NoHeader = true,
			FullScreen = true
		});
	}

	private void OnEditLabelPrinterSettings()
	{
		DialogMessageService.ShowNotification<EditLabelPrinterSettings>(null,
		new DialogParameters(), new DialogOptions()
		{
			BackdropClick = false,
			NoHeader = true,
			FullScreen = true
		});
	}

	private void OnEditPosSettings()
	{
		DialogMessageService.ShowNotification<EditPOSSettings>(null,
		new DialogParameters(), new DialogOptions()
		{
			BackdropClick = false,
			NoHeader = true,
			FullScreen = true
		});
	}

	private void OnEditScaleSettings()
	{
		DialogMessageService.ShowNotification<EditScaleSettings>(null,
		new DialogParameters(), new DialogOptions()
		{
			BackdropClick = false,
			NoHeader = true,
			FullScreen = true
		});
	}

	private async Task OnCategoryPhotoQualityChanged(PhotoQuality quality)
	{
		try
		{
			// The property changes before the save, so the page shows the new choice even if the
			// save fails; the result is not read and exceptions are dropped.
			PhotoQuality = quality;

			await Mediator.Send(new AddEditSettingByCompanyIdAndGuidCommand
			{
				CompanyId = CurrentCompanyService.CompanyId!.Value,
				Guid = ClientSetting.CATEGORY_PHOTO_QUALITY,
				Code = nameof(ClientSetting.CATEGORY_PHOTO_QUALITY),
				ValueInt = (int)PhotoQuality
			});
		}
		catch { }
	}

	private async Task UploadLogsAsync()
	{
		// A second call while one is pending, for example during the confirmation dialog, returns
		// at once; finally clears the flag on every exit, including cancel and exceptions.
		if (IsUploadingLogs)
		{
			return;
		}

		IsUploadingLogs = true;

		try
		{
			var confirmation = await DialogMessageService.ShowQuestionDialog(CustomizableDialogType.Information,
				"Czy chcesz wysłać logi diagnostyczne z ostatnich 7 dni?",
				"Wysyłanie logów",
				"Wyślij",
				"Anuluj");

			// A null result and a cancelled dialog are both treated as a refusal.
			if (confirmation is null || confirmation.Canceled)
			{
				return;
			}

			IResult<UploadClientLogsResponse> response = await Mediator.Send(new UploadClientLogsCommand());
			
			if (response.IsSuccess)
			{
				await DialogMessageService.Message(
					$"Logi zostały wysłane. Identyfikator paczki: {response.Data.BundleId}",
					"Wysyłanie logów");
				return;
			}

			// Uses a fixed message when the response message is empty or whitespace.
			await DialogMessageService.Error(
				string.IsNullOrWhiteSpace(response.Message) ? "Nie udało się wysłać logów." : response.Message,
				"Wysyłanie logów");
		}
		finally
		{
			IsUploadingLogs = false;
		}
	}
}
