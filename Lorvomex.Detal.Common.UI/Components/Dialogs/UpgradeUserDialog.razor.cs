/*
 * Confirms a user's identity in a dialog, either by login and password or by a scanned card, and
 * closes the dialog when the MediatR request succeeds. Without a Permission parameter it
 * re-verifies the currently logged-in user, whose login is prefilled. With a Permission it checks
 * whether the given credentials grant that permission. Card scans arrive through a scanner event
 * that is subscribed on initialization and detached on dispose. Failures become Polish messages
 * held in HasError and ErrorText.
 */
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using MudBlazor;
using Lorvomex.Detal.Client.Auth.Services;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Server.Application.Features.Auth.Commands;
using Lorvomex.Detal.Server.Infrastructure.Handlers.Auth.Queries;
using Lorvomex.Detal.Server.Shared.Attributes;
using Lorvomex.Detal.Server.Shared.Utilty;
using Lorvomex.Detal.Server.Shared.WellKnown;
using Lorvomex.Detal.Server.Application.Features;

namespace Lorvomex.Detal.Common.UI.Components.Dialogs;

public partial class UpgradeUserDialog : ComponentBase, IDisposable
{
	#region Inject and Properties


	[Inject]
	private IReceiptQueueService ReceiptQueue { get; set; }

	[Inject]
	private IOSKService OSKService { get; set; }
	[Inject]
	private INavigationService NavigationService { get; set; }
	[Inject]
	private IWaiterService WaiterService { get; set; }
	[Inject]
	private IDialogMessageService DialogMessageService { get; set; }


	[Inject]
	private IMediator Mediator { get; set; }

	[Inject]
	private IBarcodeScannerService BarcodeScanner { get; set; }

	[Inject]
	private IWebApplicationStyleSupplier StyleSupplier { get; set; }


	private bool isDisabled = false;
	private bool isDisposed;

	[CascadingParameter]
	public MudDialogInstance MudDialog { get; set; }

	[Parameter]
	public Permission? Permission { get; set; }

	public UpgradePermissionsDialogModel Model { get; } = new();

	[Inject]
	public IUserPermissionManager UserPermissionManager { get; set; }

	[Inject]
	public ILogger<UpgradeUserDialog> Logger { get; set; }

	/// <summary>
	/// Name comes from the PermissionDescriptionAttribute attached to the Permission value.
	/// </summary>
	public string PermissionText => Permission.GetAttribute<PermissionDescriptionAttribute>().Name;

	public bool HasError { get; set; }

	public string ErrorText { get; set; }

	#endregion

	protected override void OnInitialized()
    {
        // Dispose must remove this handler, otherwise the scanner keeps a reference to the dialog
        // and scans keep reaching it after it closes.
        BarcodeScanner.NewBarcodeScanned += CardScanned;
    }

	protected override void OnParametersSet()
	{

		// No permission means re-verification of the current user, so the login is fixed to that
		// user's name and isDisabled is set.
		if (Permission == null)
		{
			isDisabled = true;
			Model.Login = UserPermissionManager.GetCurrentUser().UserName;

		}
		else
		{
			isDisabled = false;
			// A permission check accepts any user's credentials, so the login starts empty.
			Model.Login = string.Empty;
		}

	}

	public async Task LoginByPassword()
	{
		try
		{
			HasError = false;
			ErrorText = string.Empty;

			// Blank input is rejected locally and no request is sent.
			if (string.IsNullOrWhiteSpace(Model.Login) || string.IsNullOrWhiteSpace(Model.Password))
			{

				HasError = true;
				ErrorText = "Nieprawidłowy login lub hasło";
				return;

			}


			// Both requests yield a result exposing IsSuccess and ErrorCode, so the handling below
			// is shared.
			var result = Permission switch
			{
				null => await Mediator.Send(new ValidateUserByPasswordCommand(Model.Login, Model.Password)),
				not null => await Mediator.Send(new HasPermissionByPasswordQuery(Model.Login, Model.Password, Permission.Value)),
			};


			if (result.IsSuccess)
			{
				MudDialog.Close();
				return;
			}


			HasError = true;
			// 401 and the known auth codes get specific texts. Any other code is reported as a
			// server communication error.
			ErrorText = result.ErrorCode switch
			{
				401 => "Nieprawidłowy login lub hasło",
				ErrorCode.AUTH_USER_INACTIVE => "Użytkownik nieaktywny",
				ErrorCode.AUTH_INSUFFICIENT_PERMISSION => "Użytkownik nie posiada wymaganych uprawnień",
				_ => "Błąd komunikacji z serwerem"
			};
		}
        catch (Exception ex)
        {
            Logger.LogError(ex, "Wystąpił błąd podczas logowania do weryfikacji użytkownika.");
            // HasError stays false here because it was reset above; the failure is shown only
            // through the message dialog.
            await DialogMessageService.Message("Wystąpił błąd " + ex.Message);
        }
    }

	public void Cancel()
	{
		MudDialog.Cancel();
	}

	public void ClearError()
	{
		HasError = false;
		ErrorText = string.Empty;
	}

	private async Task CardScanned(string code)
	{
		try
		{
			// In re-verification mode Model.Login is sent with the card so the card owner can be
			// compared with the current user. A permission check sends the card alone.
			var result = Permission switch
			{
				null => await Mediator.Send(new ValidateUserByCardNumberCommand(code, Model.Login)),
				not null => await Mediator.Send(new HasPermissionByCardNumberQuery(code, Permission.Value)),
			};

			if (result.IsSuccess)
			{
				MudDialog.Close();
				return;
			}


			HasError = true;
			ErrorText = result.ErrorCode switch
			{
				ErrorCode.AUTH_USER_INACTIVE => "Użytkownik nieaktywny",
				ErrorCode.AUTH_INSUFFICIENT_PERMISSION => "Użytkownik nie posiada wymaganych uprawnień",
				401 or ErrorCode.AUTH_WRONG_USER_CARD_SCANNED => " Zeskanowa karta nie należy do obecnie zalogowanego użytkownika",
				_ => "Błąd komunikacji z serwerem"
			};

			// This handler runs from the scanner event, not a UI event, so the component must be
			// told to re-render to show the error.
			StateHasChanged();
		}
        catch (Exception ex)
        {
            Logger.LogError(ex, "Wystąpił błąd podczas skanowania karty do weryfikacji użytkownika.");
            await DialogMessageService.Message("Wystąpił błąd " + ex.Message);
        }
    }

	protected virtual void Dispose(bool disposing)
	{
		// The flag makes repeated Dispose calls do nothing.
		if (isDisposed)
			return;

		if (disposing)
		{
			if (BarcodeScanner != null)
			{
				BarcodeScanner.NewBarcodeScanned -= CardScanned;
			}
		}

		isDisposed = true;
	}

	public void Dispose()
	{
		Dispose(disposing: true);
		GC.SuppressFinalize(this);
	}
}


/// <summary>
/// Credentials typed into the dialog; Login is prefilled when no permission is given.
/// </summary>
public class UpgradePermissionsDialogModel
{
	public string Login { get; set; }
	public string Password { get; set; }
}
