/*
 * Loads the stored payment-terminal configuration into a dialog, lets the user pick a terminal
 * model and a local network interface, edit the fields that model needs, and save the result.
 * OnInitializedAsync loads Model and, through the mediator, the list of local interfaces. It then
 * works out TerminalModel and SelectedAddress, and isLoading keeps the fields hidden until that is
 * done. The markup is built by hand in BuildRenderTree, and RenderFields picks which inputs appear
 * from TerminalModel, each bound straight to a Model property. Saving checks only the fields the
 * chosen model uses, copies the selection into Model, persists it, and then disconnects and
 * re-initializes the payment service before closing.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using MudBlazor;
using Lorvomex.Detal.Common.Application.Features.Settings.Responses;
using Lorvomex.Detal.Common.Application.Features.Settings.Queries;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.Application.Models;
using Lorvomex.Detal.Common.UI.Components.Layouts;
using Lorvomex.Detal.Common.UI.Icons;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Server.Shared.Wrappers;
using System.Net;
using MediatR;

namespace Lorvomex.Detal.Common.UI.Components.Dialogs;

public class EditPOSSettings : ComponentBase
{
	/// <summary>
	/// Supplied by the enclosing dialog host; Cancel and Close on it end the dialog, and only those
	/// two calls do so here.
	/// </summary>
	[CascadingParameter] public MudDialogInstance MudDialog { get; set; } = null!;
	[Inject] public ITerminalConfigurationService TerminalConfigurationService { get; set; } = null!;
	[Inject] public IPaymentService PaymentService { get; set; } = null!;
	[Inject] public ILogger<EditPOSSettings> Logger { get; set; } = null!;

    public POSSettingsModel Model { get; set; } = null!;
    /// <summary>
    /// Working choice of model, kept apart from Model.Protocol; changing the select does not touch
    /// Model, and only a save that passes the checks copies it into Model.Protocol.
    /// </summary>
    public POSSettingsModel.TerminalModelType TerminalModel { get; set; } = POSSettingsModel.TerminalModelType.None;
    public RetrieveLocalInterfacesQueryResponse? SelectedAddress { get; set; } = null!;
	/// <summary>
	/// Each error string is null when its field is valid. A non-null value is shown as that field's
	/// ErrorText and also stops buttonSave_Clicked before anything is saved.
	/// </summary>
	public string? IpError { get; private set; }
	public string? PortError { get; private set; }
	public string? TerminalNameError { get; private set; }
	public string? TerminalKeyNameError { get; private set; }
	public string? TerminalKeyPasswordError { get; private set; }
	public string? TerminalKeyVersionError { get; private set; }

	/// <summary>
	/// Starts true, so the renders that run before OnInitializedAsync finishes show the layout
	/// without touching Model or localIpAddresses.
	/// </summary>
	private bool isLoading = true;

	[Inject] private IReceiptQueueService ReceiptQueue { get; set; } = null!;
    [Inject] private IOSKService OSKService { get; set; } = null!;
    [Inject] private INavigationService NavigationService { get; set; } = null!;
    [Inject] private IWaiterService WaiterService { get; set; } = null!;
    [Inject] private IDialogMessageService DialogMessageService { get; set; } = null!;
    [Inject] private IMediator Mediator { get; set; } = null!;
    [Inject] private IBarcodeScannerService BarcodeScanner { get; set; } = null!;
    [Inject] private IWebApplicationStyleSupplier StyleSupplier { get; set; } = null!;

	/// <summary>
	/// Filled once during initialization and never reloaded; it is an empty list when the interface
	/// query does not succeed.
	/// </summary>
	private List<RetrieveLocalInterfacesQueryResponse> localIpAddresses = null!;
    protected override async Task OnInitializedAsync()
	{
		try
		{
			isLoading = true;

			// Model must be loaded before GetInitialTerminalModel runs, because that method reads
			// Model.Protocol and Model.TerminalID.
			Model = await TerminalConfigurationService.GetTerminalConfigurationAsync();

			localIpAddresses = await getLocalIPAddresses();
			TerminalModel = GetInitialTerminalModel();

			// With no saved interface id and exactly one interface found, that interface is
			// preselected. Otherwise the saved id is parsed as a GUID and matched on InterfaceID.
			// If the id does not parse or nothing matches, SelectedAddress stays null and the
			// select shows no choice.
			if (string.IsNullOrEmpty(Model.LocalInterfaceId) && localIpAddresses.Count == 1)
			{
				SelectedAddress = localIpAddresses.FirstOrDefault();
			}
			else
			{
				if (!string.IsNullOrEmpty(Model.LocalInterfaceId) &&
				    Guid.TryParse(Model.LocalInterfaceId, out Guid savedGuid))
				{
					SelectedAddress = localIpAddresses.FirstOrDefault(x => x.InterfaceID == savedGuid);
				}
			}

		}
		finally
		{
			// Runs even when loading throws, so the dialog never stays stuck in its loading state.
			isLoading = false;
		}
	}
	private void buttonCancel_Clicked()
	{
		MudDialog.Cancel();
	}

	private async Task buttonSave_Clicked()
	{
		try
		{
			// Clears every error first, so a message left from a model chosen earlier cannot block
			// a save for the current model.
			IpError = PortError = TerminalNameError = TerminalKeyNameError = TerminalKeyPasswordError = TerminalKeyVersionError = null;

			if (TerminalModel == POSSettingsModel.TerminalModelType.EService ||
				TerminalModel == POSSettingsModel.TerminalModelType.PolCard)
			{
				if (!IPAddress.TryParse(Model.TerminalIp, out _))
				{
					IpError = "Niepoprawny Address ip terminala";
				}
				else
				{
					IpError = null;
				}

				// Accepts ports 1 to 65535; for example, 0 and 70000 both set PortError.
				if (Model.TerminalPort <= 0 || Model.TerminalPort > 65535)
				{
					PortError = "Niepoprawny port terminala";
				}
				else
				{
					PortError = null;
				}
			}

			// The key-credential model also needs a parseable IP, but no port. It needs non-empty
			// name, key name and key password fields.
			if (TerminalModel == POSSettingsModel.TerminalModelType.Adyen)
			{
				if (!IPAddress.TryParse(Model.TerminalIp, out _))
				{
					IpError = "Niepoprawny Address ip terminala";
				}
				else
				{
					IpError = null;
				}

				if (string.IsNullOrEmpty(Model.TerminalName))
				{
					TerminalNameError = "Niepoprawne Id terminala";
				}
				else
				{
					TerminalNameError = null;
				}

				if (string.IsNullOrEmpty(Model.TerminalKeyName))
				{
					TerminalKeyNameError = "Niepoprawne Id klucza szyfrującego";
				}
				else
				{
					TerminalKeyNameError = null;
				}

				if (string.IsNullOrEmpty(Model.TerminalKeyPassword))
				{
					TerminalKeyPasswordError = "Niepoprawny hasło klucza szyfrującego";
				}
				else
				{
					TerminalKeyPasswordError = null;
				}

				// A key version of 0 is accepted; only negative values are rejected.
				if (Model.TerminalKeyVersion < 0)
				{
					TerminalKeyVersionError = "Niepoprawny wersja klucza szyfrującego";
				}
				else
				{
					TerminalKeyVersionError = null;
				}
			}

			// On any error the method returns before saving, so Model.Protocol and
			// LocalInterfaceId keep their old values and the dialog stays open with the messages
			// shown.
			if (IpError != null || PortError != null || TerminalNameError != null ||
				TerminalKeyNameError != null || TerminalKeyPasswordError != null || TerminalKeyVersionError != null)
			{
				return;
			}

			// A null SelectedAddress writes a null interface id into Model.
			Model.LocalInterfaceId = SelectedAddress?.InterfaceID.ToString();
			Model.Protocol = TerminalModel;
            // Hides the fields while saving; the finally block restores them whether the save
            // succeeds or fails.
            isLoading = true;

			await TerminalConfigurationService.SaveTerminalConfigurationAsync(Model);

            // Disconnects when the service is already initialized, and also whenever the chosen
            // model is None, even if it was never initialized.
            if (PaymentService.IsInitialized || TerminalModel == POSSettingsModel.TerminalModelType.None)
            {
                await PaymentService.Disconect();
            }

            // Re-initializes the service only when the saved fields are enough for the chosen
            // protocol. None, or any value with no case here, leaves the service as it was after
            // the disconnect step.
            switch (Model.Protocol)
            {
                case POSSettingsModel.TerminalModelType.PeP:
                    // The TerminalID-only model needs just a selected interface and a non-empty
                    // TerminalID; for example, TerminalID "12345678" with an interface chosen will
                    // initialize.
                    await InitializeTerminalAsync(
                        !string.IsNullOrEmpty(Model.LocalInterfaceId) && !string.IsNullOrEmpty(Model.TerminalID));
                    break;
                case POSSettingsModel.TerminalModelType.EService:
                case POSSettingsModel.TerminalModelType.PolCard:
                    // Needs an interface, a non-empty IP, and TerminalPort from 0 to 65534 as
                    // written in this condition.
                    await InitializeTerminalAsync(!string.IsNullOrEmpty(Model.LocalInterfaceId) &&
                                                  !string.IsNullOrEmpty(Model.TerminalIp) &&
                                                  Model.TerminalPort >= 0 &&
                                                  Model.TerminalPort < 65535);
                    break;
                case POSSettingsModel.TerminalModelType.Adyen:
                    await InitializeTerminalAsync(!string.IsNullOrEmpty(Model.LocalInterfaceId) &&
                                                  !string.IsNullOrEmpty(Model.TerminalIp) &&
                                                  !string.IsNullOrEmpty(Model.TerminalName) &&
                                                  !string.IsNullOrEmpty(Model.TerminalKeyName) &&
                                                  !string.IsNullOrEmpty(Model.TerminalKeyPassword) &&
                                                  Model.TerminalKeyVersion >= 0);
                    break;
            }

            // Reached only when every step above completed. An exception skips it, is logged, and
            // leaves the dialog open.
            MudDialog.Close();
        }
		catch (Exception ex)
		{
			Logger.LogError(ex, "Wystąpił błąd podczas zapisu ustawień terminala płatniczego");
		}
		finally
		{
			isLoading = false;
		}
	}

	/// <summary>
	/// Keeps the per-protocol switch short: each case passes its readiness check, and the service
	/// is initialized only when that check is true.
	/// </summary>
	private async Task InitializeTerminalAsync(bool shouldInitialize)
	{
		if (shouldInitialize)
		{
			await PaymentService.InitializeAsync();
		}
	}

	/// <summary>
	/// Any failed result gives an empty list, so the rest of the component never has to handle a
	/// null list of interfaces.
	/// </summary>
	private async Task<List<RetrieveLocalInterfacesQueryResponse>> getLocalIPAddresses()
	{
		var result = await Mediator.Send(new RetrieveLocalInterfacesQuery());

		if (result.IsSuccess)
		{
			return result.Data!;
		}

		return new List<RetrieveLocalInterfacesQueryResponse>();
	}

	/// <summary>
	/// Derives the model for configurations saved without a Protocol. A null Protocol with a
	/// non-empty TerminalID gives PeP, and with an empty one gives None. For example, Protocol null
	/// and TerminalID "42" give PeP, while a set Protocol is used as is.
	/// </summary>
	private POSSettingsModel.TerminalModelType GetInitialTerminalModel()
	{
		return Model.Protocol switch
		{
			null when string.IsNullOrEmpty(Model.TerminalID) => POSSettingsModel.TerminalModelType.None,
			null when !string.IsNullOrEmpty(Model.TerminalID) => POSSettingsModel.TerminalModelType.PeP,
			_ => Model.Protocol.Value
		};
	}

	/// <summary>
	/// The content and buttons are handed to SettingsDialogLayout as RenderFragments, and isLoading
	/// is passed on each render so the layout can show its own loading state.
	/// </summary>
	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "div");
		builder.OpenComponent<SettingsDialogLayout>(1);
		builder.AddComponentParameter(2, "PageTitle", "Edycja ustawień terminala płatniczego");
		builder.AddComponentParameter(3, "IsLoading", isLoading);
		builder.AddComponentParameter(4, "Content", (RenderFragment)RenderContent);
		builder.AddComponentParameter(5, "Buttons", (RenderFragment)RenderButtons);
		builder.CloseComponent();
		builder.CloseElement();
	}

	/// <summary>
	/// Skips everything while loading, because RenderFields reads Model and the interface list.
	/// </summary>
	private void RenderContent(RenderTreeBuilder builder)
	{
		if (isLoading)
		{
			return;
		}

		builder.OpenComponent<MudItem>(0);
		builder.AddComponentParameter(1, "Class", "editDeviceSettingsMainContent");
		builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(inputBuilder =>
		{
			inputBuilder.OpenComponent<MudItem>(0);
			inputBuilder.AddComponentParameter(1, "Class", "inputContent");
			inputBuilder.AddComponentParameter(2, "ChildContent", (RenderFragment)(gridBuilder =>
			{
				gridBuilder.OpenComponent<MudGrid>(0);
				gridBuilder.AddComponentParameter(1, "ChildContent", (RenderFragment)RenderFields);
				gridBuilder.CloseComponent();
			}));
			inputBuilder.CloseComponent();
		}));
		builder.CloseComponent();
	}

	/// <summary>
	/// Each RenderItem gets its own sequence number, 0 to 15, and is wrapped in a region. This
	/// keeps the diff from mixing up fields of different models when TerminalModel changes and the
	/// set of items changes.
	/// </summary>
	private void RenderFields(RenderTreeBuilder builder)
	{
		RenderItem(builder, 0, 12, RenderTerminalModelSelect);

		if (TerminalModel == POSSettingsModel.TerminalModelType.PeP)
		{
			RenderItem(builder, 1, 4, RenderLocalAddressSelect);
			RenderItem(builder, 2, 4, fieldBuilder => RenderPlainNumericField(fieldBuilder, "Id teminala", Model.TerminalID, value => Model.TerminalID = value));
			RenderItem(builder, 3, 4, RenderTimeoutField);
		}

		if (TerminalModel == POSSettingsModel.TerminalModelType.EService ||
		    TerminalModel == POSSettingsModel.TerminalModelType.PolCard)
		{
			RenderItem(builder, 4, 3, RenderLocalAddressSelect);
			RenderItem(builder, 5, 3, fieldBuilder => RenderTextField(fieldBuilder, "Adres IP terminala", IpError, Model.TerminalIp, value => Model.TerminalIp = value));
			RenderItem(builder, 6, 3, fieldBuilder => RenderValidatedNumericField(fieldBuilder, "Port terminala", PortError, "Pattern", "[0-9]", Model.TerminalPort, value => Model.TerminalPort = value));
			RenderItem(builder, 7, 3, RenderTimeoutField);
		}

		if (TerminalModel == POSSettingsModel.TerminalModelType.Adyen)
		{
			RenderItem(builder, 8, 3, RenderLocalAddressSelect);
			RenderItem(builder, 9, 3, fieldBuilder => RenderTextField(fieldBuilder, "Adres IP terminala", IpError, Model.TerminalIp, value => Model.TerminalIp = value));
			RenderItem(builder, 10, 3, fieldBuilder => RenderTextField(fieldBuilder, "Id terminala", TerminalNameError, Model.TerminalName, value => Model.TerminalName = value));
			RenderItem(builder, 11, 3, fieldBuilder => RenderTextField(fieldBuilder, "Id klucza szyfrującego", TerminalKeyNameError, Model.TerminalKeyName, value => Model.TerminalKeyName = value));
			RenderItem(builder, 12, 3, fieldBuilder => RenderTextField(fieldBuilder, "Hasło klucza szyfrującego", TerminalKeyPasswordError, Model.TerminalKeyPassword, value => Model.TerminalKeyPassword = value, InputType.Password));
			// The attribute pair passed here is "id"/"inputLabelId", where the port field passes
			// "Pattern"/"[0-9]"; RenderValidatedNumericField adds whichever pair it receives at
			// sequence 5.
			RenderItem(builder, 13, 3, fieldBuilder => RenderValidatedNumericField(fieldBuilder, "Wersja klucza szyfrującego", TerminalKeyVersionError, "id", "inputLabelId", Model.TerminalKeyVersion, value => Model.TerminalKeyVersion = value));
			RenderItem(builder, 14, 3, RenderTimeoutField);
			RenderItem(builder, 15, 12, RenderPrinterCheckBox);
		}
	}

	/// <summary>
	/// OpenRegion gives the MudItem its own sequence space, so every helper can number from 0 while
	/// callers keep distinct outer sequence numbers.
	/// </summary>
	private static void RenderItem(RenderTreeBuilder builder, int sequence, int xs, RenderFragment content)
	{
		builder.OpenRegion(sequence);
		builder.OpenComponent<MudItem>(0);
		builder.AddComponentParameter(1, "xs", xs);
		builder.AddComponentParameter(2, "ChildContent", content);
		builder.CloseComponent();
		builder.CloseRegion();
	}

	/// <summary>
	/// Writes sequences 3 to 8. Callers must add only sequences 1 and 2 before calling it and 9 or
	/// higher after, which both select helpers do.
	/// </summary>
	private static void AddSelectAppearance(RenderTreeBuilder builder)
	{
		builder.AddComponentParameter(3, "TransformOrigin", Origin.TopCenter);
		builder.AddComponentParameter(4, "AnchorOrigin", Origin.BottomCenter);
		builder.AddComponentParameter(5, "Class", "inputColors inputTextField");
		builder.AddComponentParameter(6, "AdornmentIcon", CustomIcons.ChevronDown);
		builder.AddComponentParameter(7, "Underline", false);
		builder.AddComponentParameter(8, "Variant", Variant.Text);
	}

	/// <summary>
	/// EventCallback.Factory.Create with this as receiver re-renders the component after
	/// TerminalModel is set, which makes RenderFields swap in the fields for the new model.
	/// </summary>
	private void RenderTerminalModelSelect(RenderTreeBuilder builder)
	{
		builder.OpenComponent<MudSelect<POSSettingsModel.TerminalModelType>>(0);
		builder.AddComponentParameter(1, "FullWidth", false);
		builder.AddComponentParameter(2, "Label", "Model");
		AddSelectAppearance(builder);
		builder.AddComponentParameter(9, "Value", TerminalModel);
		builder.AddComponentParameter(10, "ValueChanged", EventCallback.Factory.Create<POSSettingsModel.TerminalModelType>(this, value => TerminalModel = value));
		builder.AddComponentParameter(11, "ChildContent", (RenderFragment)(itemsBuilder =>
		{
			RenderSelectItem(itemsBuilder, POSSettingsModel.TerminalModelType.None, "Brak");
			RenderSelectItem(itemsBuilder, POSSettingsModel.TerminalModelType.PeP, "PeP");
			RenderSelectItem(itemsBuilder, POSSettingsModel.TerminalModelType.EService, "eService");
			RenderSelectItem(itemsBuilder, POSSettingsModel.TerminalModelType.Adyen, "Adyen");
			RenderSelectItem(itemsBuilder, POSSettingsModel.TerminalModelType.PolCard, "PolCard");
		}));
		builder.CloseComponent();
	}

	/// <summary>
	/// Options come from localIpAddresses, each labelled as the address followed by the interface
	/// name in brackets. Picking one only updates SelectedAddress; Model gets the id at save time.
	/// </summary>
	private void RenderLocalAddressSelect(RenderTreeBuilder builder)
	{
		builder.OpenComponent<MudSelect<RetrieveLocalInterfacesQueryResponse>>(0);
		builder.AddComponentParameter(1, "FullWidth", false);
		builder.AddComponentParameter(2, "Label", "Lokalny adres IP");
		AddSelectAppearance(builder);
		builder.AddComponentParameter(9, "Value", SelectedAddress);
		builder.AddComponentParameter(10, "ValueChanged", EventCallback.Factory.Create<RetrieveLocalInterfacesQueryResponse>(this, value => SelectedAddress = value));
		builder.AddComponentParameter(11, "ChildContent", (RenderFragment)(itemsBuilder =>
		{
			foreach (var item in localIpAddresses)
			{
				RenderSelectItem(itemsBuilder, item, $"{item.IPAddress.ToString()} ({item.InterfaceName})");
			}
		}));
		builder.CloseComponent();
	}

	/// <summary>
	/// Generic, so the model select and the interface select share one item builder.
	/// </summary>
	private static void RenderSelectItem<TValue>(RenderTreeBuilder builder, TValue value, string text)
	{
		builder.OpenComponent<MudSelectItem<TValue>>(0);
		builder.AddComponentParameter(1, "Value", value);
		builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(contentBuilder => contentBuilder.AddContent(0, text)));
		builder.CloseComponent();
	}

	/// <summary>
	/// The Error flag is derived from whether error is non-empty. Immediate makes every keystroke
	/// run valueChanged, so Model already holds the latest text when the save runs its checks.
	/// </summary>
	private void RenderTextField(RenderTreeBuilder builder, string label, string? error, string value, Action<string> valueChanged, InputType inputType = InputType.Text)
	{
		builder.OpenComponent<MudTextField<string>>(0);
		builder.AddComponentParameter(1, "Class", "inputTextField");
		builder.AddComponentParameter(2, "Label", label);
		builder.AddComponentParameter(3, "Error", !string.IsNullOrEmpty(error));
		builder.AddComponentParameter(4, "ErrorText", error);
		builder.AddComponentParameter(5, "id", "inputLabelId");
		builder.AddComponentParameter(6, "Immediate", true);
		builder.AddComponentParameter(7, "Underline", false);
		builder.AddComponentParameter(8, "InputType", inputType);
		builder.AddComponentParameter(9, "Value", value);
		builder.AddComponentParameter(10, "ValueChanged", EventCallback.Factory.Create<string>(this, valueChanged));
		builder.CloseComponent();
	}

	/// <summary>
	/// Shows error state like RenderTextField. The caller picks one extra parameter name and value,
	/// added at sequence 5, so two fields can share this helper with different attributes.
	/// </summary>
	private void RenderValidatedNumericField(RenderTreeBuilder builder, string label, string? error, string attributeName, string attributeValue, int value, Action<int> valueChanged)
	{
		builder.OpenComponent<MudNumericField<int>>(0);
		builder.AddComponentParameter(1, "Class", "inputTextField");
		builder.AddComponentParameter(2, "Label", label);
		builder.AddComponentParameter(3, "Error", !string.IsNullOrEmpty(error));
		builder.AddComponentParameter(4, "ErrorText", error);
		builder.AddComponentParameter(5, attributeName, attributeValue);
		builder.AddComponentParameter(6, "Immediate", true);
		builder.AddComponentParameter(7, "HideSpinButtons", true);
		builder.AddComponentParameter(8, "Underline", false);
		builder.AddComponentParameter(9, "Value", value);
		builder.AddComponentParameter(10, "ValueChanged", EventCallback.Factory.Create<int>(this, valueChanged));
		builder.CloseComponent();
	}

	/// <summary>
	/// Has no error state. It caps input at 8 characters and is used for TerminalID and Timeout,
	/// whose values are not checked on save.
	/// </summary>
	private void RenderPlainNumericField<TValue>(RenderTreeBuilder builder, string label, TValue value, Action<TValue> valueChanged)
	{
		builder.OpenComponent<MudNumericField<TValue>>(0);
		builder.AddComponentParameter(1, "Class", "inputColors inputTextField");
		builder.AddComponentParameter(2, "Label", label);
		builder.AddComponentParameter(3, "ErrorText", "ErrorText");
		builder.AddComponentParameter(4, "Immediate", true);
		builder.AddComponentParameter(5, "Pattern", "[0-9]");
		builder.AddComponentParameter(6, "MaxLength", 8);
		builder.AddComponentParameter(7, "HideSpinButtons", true);
		builder.AddComponentParameter(8, "Underline", false);
		builder.AddComponentParameter(9, "Value", value);
		builder.AddComponentParameter(10, "ValueChanged", EventCallback.Factory.Create<TValue>(this, valueChanged));
		builder.CloseComponent();
	}

	private void RenderTimeoutField(RenderTreeBuilder builder)
	{
		RenderPlainNumericField(builder, "Timeout terminala (s)", Model.Timeout, value => Model.Timeout = value);
	}

	/// <summary>
	/// Shown only for the key-credential model, and bound directly to Model.IsTerminalWithPrinter.
	/// </summary>
	private void RenderPrinterCheckBox(RenderTreeBuilder builder)
	{
		builder.OpenComponent<MudCheckBox<bool>>(0);
		builder.AddComponentParameter(1, "Class", "checkButton");
		builder.AddComponentParameter(2, "Value", Model.IsTerminalWithPrinter);
		builder.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => Model.IsTerminalWithPrinter = value));
		builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(textBuilder => RenderText(textBuilder, null, "Drukuj potwierdzenia na drukarce fiskalnej")));
		builder.CloseComponent();
	}

	/// <summary>
	/// Cancel closes through MudDialog.Cancel without saving, and save runs the checks described in
	/// buttonSave_Clicked.
	/// </summary>
	private void RenderButtons(RenderTreeBuilder builder)
	{
		builder.OpenComponent<MudItem>(0);
		builder.AddComponentParameter(1, "Class", "editDeviceSettingsButtons");
		builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(buttonsBuilder =>
		{
			RenderButton(buttonsBuilder, 0, EventCallback.Factory.Create<MouseEventArgs>(this, buttonCancel_Clicked), Variant.Outlined, "Anuluj");
			RenderButton(buttonsBuilder, 1, EventCallback.Factory.Create<MouseEventArgs>(this, buttonSave_Clicked), Variant.Filled, "Zapisz");
		}));
		builder.CloseComponent();
	}

	/// <summary>
	/// The region lets both buttons reuse inner sequences 0 to 5 under distinct outer sequence
	/// numbers.
	/// </summary>
	private static void RenderButton(RenderTreeBuilder builder, int sequence, EventCallback<MouseEventArgs> onClick, Variant variant, string text)
	{
		builder.OpenRegion(sequence);
		builder.OpenComponent<MudButton>(0);
		builder.AddComponentParameter(1, "OnClick", onClick);
		builder.AddComponentParameter(2, "Class", "float-right mr-4");
		builder.AddComponentParameter(3, "Variant", variant);
		builder.AddComponentParameter(4, "Color", Color.Primary);
		builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(textBuilder => RenderText(textBuilder, "font-size:1.8rem", text)));
		builder.CloseComponent();
		builder.CloseRegion();
	}

	/// <summary>
	/// Adds the Style parameter only when one is given; the checkbox passes null and so keeps
	/// MudText's default style.
	/// </summary>
	private static void RenderText(RenderTreeBuilder builder, string? style, string text)
	{
		builder.OpenComponent<MudText>(0);
		if (style != null)
		{
			builder.AddComponentParameter(1, "Style", style);
		}
		builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(contentBuilder => contentBuilder.AddContent(0, text)));
		builder.CloseComponent();
	}
}
