/*
 * A Blazor dialog component that edits the label printer's IP address and DPI. It loads the
 * settings from ConfigurationService into Model, binds a MudBlazor form straight to that model and
 * then saves it or clears it. OnInitializedAsync fills Model before the form is used. Save writes
 * validation messages into IpError and DpiError, which the render tree shows on the fields, and
 * stores the model only when both messages are empty. Clear asks for confirmation, saves a blank
 * model and closes the dialog. The render tree is built by hand with fixed sequence numbers.
 */
using System;
using System.Net;
using System.Threading.Tasks;

using MediatR;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;

using MudBlazor;

using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.Application.Models;
using Lorvomex.Detal.Common.UI.Components.Layouts;
using Lorvomex.Detal.Common.UI.Interfaces;

namespace Lorvomex.Detal.Common.UI.Components.Dialogs
{
	public class EditLabelPrinterSettings : ComponentBase
	{
		[CascadingParameter]
		public MudDialogInstance MudDialog { get; set; }

		[Inject]
		public ILabelPrinterConfigurationService ConfigurationService { get; set; }

		[Inject]
		public ILogger<EditLabelPrinterSettings> Logger { get; set; }

		public LabelPrinterSettingsModel Model { get; set; }

		/// <summary>
		/// True when the IP has non-whitespace text or a DPI is set; a model holding only DPI 300
		/// still counts. With a null Model both tests give false, so the clear button stays hidden.
		/// </summary>
		private bool hasPrinterConfiguration => !string.IsNullOrWhiteSpace(Model?.PrinterIP) || Model?.PrinterDpi != null;
		/// <summary>
		/// Set only by ButtonSave_Clicked, where null means the field passed. The render tree turns
		/// a non-empty value into the field's error flag and text.
		/// </summary>
		public string IpError { get; private set; }
		public string DpiError { get; private set; }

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

		/// <summary>
		/// Starts true so SettingsDialogLayout shows loading until OnInitializedAsync has finished.
		/// </summary>
		private bool isLoading = true;

		protected override async Task OnInitializedAsync()
		{
			try
			{
				isLoading = true;
				Model = await ConfigurationService.GetConfigurationAsync();
			}
			catch (Exception e)
			{
				Logger.LogError(e, "Wystąpił błąd podczas otwierania ustawień drukarki etykiet");
				// On a load failure the form still gets an empty model to bind to, so the user can
				// enter new settings.
				Model = new LabelPrinterSettingsModel();
			}
			finally
			{
				// Clears the loading state on both the success path and the failure path.
				isLoading = false;
			}
		}

		private void ButtonCancel_Clicked()
		{
			MudDialog.Cancel();
		}

		private async Task ButtonClear_Clicked()
		{
			var dialogResult = await DialogMessageService.ShowQuestionDialog(
				CustomizableDialogType.Warning,
				"Czy na pewno chcesz wyczyścić ustawienia drukarki etykiet?",
				"Wyczyść ustawienia drukarki",
				"Wyczyść",
				"Anuluj",
				"Drukowanie etykiet zostanie wyłączone."
			);

			// A null result is treated the same as an explicit cancel, and nothing is changed.
			if (dialogResult == null || dialogResult.Canceled)
			{
				return;
			}

			try
			{
				isLoading = true;
				// Forces a render so the loading indicator appears while the blank model is saved.
				await InvokeAsync(StateHasChanged);

				await ConfigurationService.SaveConfigurationAsync(new LabelPrinterSettingsModel());

				// Reached only if the save did not throw. On an exception the dialog stays open
				// and shows an error instead.
				MudDialog.Close();
			}
			catch (Exception e)
			{
				Logger.LogError(e, "Wystąpił błąd podczas czyszczenia ustawień drukarki etykiet");

				// Puts the form back before the error message appears, so the dialog does not stay
				// in the loading state.
				isLoading = false;
				await InvokeAsync(StateHasChanged);

				await DialogMessageService.Error("Nie udało się wyczyścić ustawień drukarki etykiet.", null, null);
			}
		}

		private async Task ButtonSave_Clicked()
		{
			// TryParse rejects null and empty text, so a blank IP gets an error. It accepts both
			// IPv4 and IPv6 text.
			if (!IPAddress.TryParse(Model.PrinterIP, out IPAddress _))
			{
				IpError = "Niepoprawny adres IP drukarki";
			}
			else
			{
				IpError = null;
			}

			// Both checks run on every click, so both fields can show their messages after a
			// single press of Save.
			if (Model.PrinterDpi == null)
			{
				DpiError = "DPI drukarki jest wymagane";
			}
			else if (Model.PrinterDpi <= 0 || Model.PrinterDpi > ushort.MaxValue)
			{
				// Accepts only 1 to 65535. For example, 0 or 70000 lands here.
				DpiError = "Niepoprawne DPI drukarki";
			}
			else
			{
				DpiError = null;
			}

			// Concatenating two nulls gives an empty string, so this passes only when neither
			// field has an error.
			if (string.IsNullOrEmpty(IpError + DpiError))
			{
				// Saves the same Model instance the form has been editing, and then closes the
				// dialog.
				await ConfigurationService.SaveConfigurationAsync(Model);
				MudDialog.Close();
			}
		}

		/// <summary>
		/// Markup is built by hand. Each sequence number is a constant that diffing uses to match
		/// frames, so new frames need new numbers that are not already in use.
		/// </summary>
		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenElement(0, "div");
			builder.OpenComponent<SettingsDialogLayout>(2);
			builder.AddComponentParameter(3, "PageTitle", "Edycja ustawień drukarki etykiet");
			builder.AddComponentParameter(4, "IsLoading", isLoading);
			// Content and Buttons are render fragments that SettingsDialogLayout places inside its
			// own frame.
			builder.AddAttribute(5, "Content", (RenderFragment)(content =>
			{
				content.OpenComponent<MudItem>(6);
				content.AddComponentParameter(7, "Class", "editDeviceSettingsMainContent");
				content.AddAttribute(8, "ChildContent", (RenderFragment)(mainContent =>
				{
					mainContent.OpenComponent<MudForm>(9);
					mainContent.AddAttribute(10, "ChildContent", (RenderFragment)(form =>
					{
						form.OpenComponent<MudItem>(11);
						form.AddComponentParameter(12, "Class", "inputContent");
						form.AddAttribute(13, "ChildContent", (RenderFragment)(inputContent =>
						{
							inputContent.OpenComponent<MudGrid>(14);
							inputContent.AddAttribute(15, "ChildContent", (RenderFragment)(grid =>
							{
								grid.OpenComponent<MudItem>(16);
								grid.AddComponentParameter(17, "xs", 6);
								grid.AddAttribute(18, "ChildContent", (RenderFragment)(ipItem =>
								{
									ipItem.OpenComponent<MudTextField<string>>(19);
									ipItem.AddComponentParameter(20, "Class", "inputTextField");
									ipItem.AddComponentParameter(21, "Label", "Adres IP drukarki");
									ipItem.AddComponentParameter(22, "Error", !string.IsNullOrEmpty(IpError));
									ipItem.AddComponentParameter(23, "ErrorText", IpError);
									ipItem.AddComponentParameter(24, "InputId", "inputLabelId");
									ipItem.AddComponentParameter(25, "Immediate", true);
									ipItem.AddComponentParameter(26, "Clearable", true);
									ipItem.AddComponentParameter(27, "Value", Model.PrinterIP);
									// Writes each change straight into Model. With Immediate set
									// this happens on every keystroke, and nothing is checked
									// until Save.
									ipItem.AddComponentParameter(28, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Model.PrinterIP = value));
									ipItem.CloseComponent();
								}));
								grid.CloseComponent();

								grid.OpenComponent<MudItem>(30);
								grid.AddComponentParameter(31, "xs", 6);
								grid.AddAttribute(32, "ChildContent", (RenderFragment)(dpiItem =>
								{
									dpiItem.OpenComponent<MudNumericField<int?>>(33);
									dpiItem.AddComponentParameter(34, "Class", "inputTextField");
									dpiItem.AddComponentParameter(35, "Label", "DPI drukarki");
									dpiItem.AddComponentParameter(36, "Error", !string.IsNullOrEmpty(DpiError));
									dpiItem.AddComponentParameter(37, "ErrorText", DpiError);
									dpiItem.AddComponentParameter(38, "Pattern", "[0-9]");
									dpiItem.AddComponentParameter(39, "HideSpinButtons", true);
									dpiItem.AddComponentParameter(40, "Immediate", true);
									dpiItem.AddComponentParameter(41, "Clearable", true);
									dpiItem.AddComponentParameter(42, "Value", Model.PrinterDpi);
									// The nullable int lets the user clear the field to null,
									// which Save then reports as required.
									dpiItem.AddComponentParameter(43, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => Model.PrinterDpi = value));
									dpiItem.CloseComponent();
								}));
								grid.CloseComponent();
							}));
							inputContent.CloseComponent();
						}));
						form.CloseComponent();
					}));
					mainContent.CloseComponent();
				}));
				content.CloseComponent();
			}));
			builder.AddAttribute(44, "Buttons", (RenderFragment)(buttons =>
			{
				buttons.OpenComponent<MudItem>(45);
				buttons.AddComponentParameter(46, "Class", "editDeviceSettingsButtons");
				buttons.AddAttribute(47, "ChildContent", (RenderFragment)(buttonsContent =>
				{
					// Checked on every render. Since the callbacks created with this trigger a
					// re-render, emptying both fields hides the clear button right away.
					if (hasPrinterConfiguration)
					{
						buttonsContent.OpenComponent<MudButton>(48);
						// Uses the confirmation flow in ButtonClear_Clicked, which ends by saving
						// an empty LabelPrinterSettingsModel.
						buttonsContent.AddComponentParameter(49, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ButtonClear_Clicked));
						buttonsContent.AddComponentParameter(50, "Class", "clearPrinterSettingsButton");
						buttonsContent.AddComponentParameter(51, "Variant", Variant.Outlined);
						buttonsContent.AddComponentParameter(52, "Color", Color.Error);
						buttonsContent.AddAttribute(53, "ChildContent", (RenderFragment)(clearButton =>
						{
							clearButton.OpenComponent<MudText>(54);
							clearButton.AddComponentParameter(55, "Style", "font-size:1.8rem");
							clearButton.AddAttribute(56, "ChildContent", (RenderFragment)(clearText =>
							{
								clearText.AddMarkupContent(57, "Wyczyść ustawienia drukarki");
							}));
							clearButton.CloseComponent();
						}));
						buttonsContent.CloseComponent();
					}

					buttonsContent.OpenComponent<MudButton>(58);
					// Cancel closes the dialog without saving. Any edits stay only in the
					// in-memory Model.
					buttonsContent.AddComponentParameter(59, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ButtonCancel_Clicked));
					buttonsContent.AddComponentParameter(60, "Class", "float-right mr-4 buttonCanel");
					buttonsContent.AddComponentParameter(61, "Variant", Variant.Outlined);
					buttonsContent.AddComponentParameter(62, "Color", Color.Primary);
					buttonsContent.AddAttribute(63, "ChildContent", (RenderFragment)(cancelButton =>
					{
						cancelButton.OpenComponent<MudText>(64);
						cancelButton.AddComponentParameter(65, "Style", "font-size:1.8rem");
						cancelButton.AddAttribute(66, "ChildContent", (RenderFragment)(cancelText =>
						{
							cancelText.AddContent(67, "Anuluj");
						}));
						cancelButton.CloseComponent();
					}));
					buttonsContent.CloseComponent();

					buttonsContent.OpenComponent<MudButton>(69);
					// Runs validation first. The dialog closes only when both fields are valid and
					// the save has returned.
					buttonsContent.AddComponentParameter(70, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ButtonSave_Clicked));
					buttonsContent.AddComponentParameter(71, "Class", "float-right mr-4 buttonSave submitbutton");
					buttonsContent.AddComponentParameter(72, "Variant", Variant.Filled);
					buttonsContent.AddComponentParameter(73, "Color", Color.Primary);
					buttonsContent.AddAttribute(74, "ChildContent", (RenderFragment)(saveButton =>
					{
						saveButton.OpenComponent<MudText>(75);
						saveButton.AddComponentParameter(76, "Style", "font-size:1.8rem");
						saveButton.AddAttribute(77, "ChildContent", (RenderFragment)(saveText =>
						{
							saveText.AddContent(78, "Zapisz");
						}));
						saveButton.CloseComponent();
					}));
					buttonsContent.CloseComponent();
				}));
				buttons.CloseComponent();
			}));
			// Closes SettingsDialogLayout. Every Open call must be matched by a Close in reverse
			// order, or the render tree is malformed.
			builder.CloseComponent();
			builder.CloseElement();
		}
	}
}
