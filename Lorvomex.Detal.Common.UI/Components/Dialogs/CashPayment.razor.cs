/*
 * Collects the amount handed over for a cash payment or for an additional payment method and
 * returns it to the dialog's opener. Preset buttons built from the Cash enum and a numeric input
 * field both write Income. The panel beneath recomputes the change and the accept button state
 * from Income and ToPay on each render. Choosing the Custom button makes OnAfterRenderAsync open
 * the on-screen numeric keyboard for the input through JavaScript. Submit rejects amounts of
 * 100,000,000 or more with a message, and otherwise closes the dialog with Income as the OK
 * result.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using Lorvomex.Detal.Common.Application.WellKnown;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Common.UI.Components.Inputs;
using Lorvomex.Detal.Common.UI.Components.Layouts;
using Lorvomex.Detal.Server.Shared.WellKnown;
using Lorvomex.Detal.Server.Shared.Abstractions;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.Application.Models;
using Lorvomex.Detal.Server.Shared.Utilty;
using zaltelin.Payments.Abstractions;
using zaltelin.Payments.eService.Models;
using MediatR;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static Lorvomex.Detal.Server.Shared.WellKnown.AppEnums;

namespace Lorvomex.Detal.Common.UI.Components.Dialogs;

public class CashPayment : ComponentBase
{
	[Inject] IJSRuntime JS { get; set; } = null!;
	[CascadingParameter] public MudDialogInstance MudDialog { get; set; } = null!;
	[Parameter] public decimal ToPay { get; set; }
	/// <summary>
	/// Supplies the name shown in the header and input label when PaymentType is the additional
	/// method; a null value leaves an empty name in those texts.
	/// </summary>
	[Parameter] public AdditionalPaymentMethod? AdditionalPaymentMethod { get; set; }
	[Parameter] public PaymentType PaymentType { get; set; }

	[Inject] IReceiptQueueService ReceiptQueue { get; set; } = null!;
	[Inject] IOSKService OSKService { get; set; } = null!;
	[Inject] INavigationService NavigationService { get; set; } = null!;
	[Inject] IWaiterService WaiterService { get; set; } = null!;
	[Inject] IDialogMessageService DialogMessageService { get; set; } = null!;
	[Inject] IMediator Mediator { get; set; } = null!;
	[Inject] IBarcodeScannerService BarcodeScanner { get; set; } = null!;
	[Inject] IWebApplicationStyleSupplier StyleSupplier { get; set; } = null!;

	bool isLoading = false;
	/// <summary>
	/// Tracks which preset button was pressed last; it decides which button is drawn filled and
	/// whether the keyboard opens after rendering.
	/// </summary>
	Cash SelectedButton { get; set; }
	/// <summary>
	/// Amount received, written both by ButtonChanged and by the numeric field's change callback;
	/// whichever ran last wins.
	/// </summary>
	decimal Income { get; set; }
	/// <summary>
	/// Change to hand back, clamped at zero so an underpayment never shows as negative: ToPay 45.50
	/// with Income 50 gives 4.50, while Income 40 gives 0.00.
	/// </summary>
	decimal Rest => Math.Max(Income - ToPay, decimal.Zero);
	/// <summary>
	/// Accept stays disabled until Income covers ToPay: Income 45.49 against 45.50 disables it,
	/// while exactly 45.50 enables it.
	/// </summary>
	bool SubmitButtonDisabled => Income < ToPay;

	/// <summary>
	/// Any PaymentType other than the additional method falls back to the cash wording; InputText
	/// below follows the same rule.
	/// </summary>
	string HeaderText => PaymentType switch
	{
		PaymentType.AdditionalPaymentMethod => $"Płatność {AdditionalPaymentMethod?.Name}",
		_ => $"Płatność gotówką"
	};

	string InputText => PaymentType switch
	{
		PaymentType.AdditionalPaymentMethod => $"Podaj kwotę {AdditionalPaymentMethod?.Name}",
		_ => $"Podaj kwotę gotówki"
	};


	/// <summary>
	/// Runs after every render, not only the first, so while Custom stays selected the keyboard
	/// call repeats after each re-render, such as after every typed change. The element id passed
	/// here must match the id given to the numeric field in BuildRenderTree.
	/// </summary>
	protected override async Task OnAfterRenderAsync(bool firstRender)
	{
		if (SelectedButton == Cash.Custom)
		{
			await JS.InvokeVoidAsync("OSK.showNumericKeyboardForField", "cashInputField");
		}
	}

	async Task Submit()
	{
		// The bound is inclusive, so exactly 100,000,000 is rejected too. After the message the
		// dialog stays open, so the amount can be corrected.
		if (Income >= 100000000)
		{
			await DialogMessageService.Message($"Kwota gotówki nie może być większa niż {100000000m:n2} zł.");
			return;
		}

		// The opener receives the decimal Income as the dialog data, including any overpayment;
		// Rest is only displayed and is not returned.
		MudDialog.Close(DialogResult.Ok(Income));
	}

	/// <summary>
	/// FullAmount copies ToPay, so the payment is exact and the change is zero. Custom clears
	/// Income to zero for manual entry. Every other preset uses the value attached to its enum
	/// entry; for example, an entry carrying 50 sets Income to 50 regardless of what was typed
	/// before.
	/// </summary>
	void ButtonChanged(EnumInfo<Cash> info)
	{
		SelectedButton = info.Enum;

		switch (info.Enum)
		{
			case Cash.FullAmount:
				Income = ToPay;
				break;

			case Cash.Custom:
				Income = decimal.Zero;
				break;

			default:
				Income = (decimal)info.Value;
				break;
		}
	}

	/// <summary>
	/// Builds a full-screen layout with two stacked areas: a grid of preset buttons, and a payment
	/// panel with the input field, amount due, amount received, change and the accept button. Each
	/// integer is a fixed sequence number the renderer uses to match frames between renders. The
	/// numbers inside the button loop repeat for every button because they mark the same position
	/// in the markup.
	/// </summary>
	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "b-5cejxjhfr8");

		builder.OpenComponent<FullScreenDialogLayout>(2);
		builder.AddComponentParameter(3, "PageTitle", HeaderText);
		builder.AddComponentParameter(4, "IsLoading", isLoading);
		builder.AddAttribute(5, "Content", (RenderFragment)(contentBuilder =>
		{
			contentBuilder.OpenComponent<MudGrid>(6);
			contentBuilder.AddComponentParameter(7, "Class", "cashPaymentGridContainer");
			contentBuilder.AddAttribute(8, "ChildContent", (RenderFragment)(gridBuilder =>
			{
				gridBuilder.OpenComponent<MudItem>(9);
				gridBuilder.AddComponentParameter(10, "xs", 12);
				gridBuilder.AddComponentParameter(11, "Class", "gridButtonContainer");
				gridBuilder.AddAttribute(12, "ChildContent", (RenderFragment)(buttonsItemBuilder =>
				{
					buttonsItemBuilder.OpenComponent<MudGrid>(13);
					buttonsItemBuilder.AddComponentParameter(14, "Class", "buttonGridContent");
					buttonsItemBuilder.AddAttribute(15, "ChildContent", (RenderFragment)(buttonsGridBuilder =>
					{
						// Buttons follow the enum's listed order. The full-amount preset is left
						// out for an additional payment method, so only custom and fixed amounts
						// can be picked there.
						foreach (var item in Enum<Cash>.ToList())
						{
							if (PaymentType == PaymentType.AdditionalPaymentMethod && item.Enum == Cash.FullAmount)
							{
								continue;
							}

							buttonsGridBuilder.OpenComponent<MudItem>(16);
							buttonsGridBuilder.AddComponentParameter(17, "Class", "py-0 px-2 cashButtonsContainer");
							buttonsGridBuilder.AddAttribute(18, "ChildContent", (RenderFragment)(cashItemBuilder =>
							{
								cashItemBuilder.OpenComponent<MudButton>(19);
								// Each foreach iteration has its own item variable, so every
								// button's lambda passes its own entry to ButtonChanged.
								cashItemBuilder.AddComponentParameter(20, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ButtonChanged(item)));
								cashItemBuilder.AddComponentParameter(21, "FullWidth", true);
								cashItemBuilder.AddComponentParameter(22, "Color", Color.Primary);
								cashItemBuilder.AddComponentParameter(23, "Class", "d-inline buttons");
								cashItemBuilder.AddComponentParameter(24, "Variant", item.Enum == SelectedButton ? Variant.Filled : Variant.Outlined);
								cashItemBuilder.AddAttribute(25, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(26, item.Description)));
								cashItemBuilder.CloseComponent();
							}));
							buttonsGridBuilder.CloseComponent();
						}
					}));
					buttonsItemBuilder.CloseComponent();
				}));
				gridBuilder.CloseComponent();

				gridBuilder.OpenComponent<MudItem>(28);
				gridBuilder.AddComponentParameter(29, "xs", 12);
				gridBuilder.AddComponentParameter(30, "Class", "paymentContainer");
				gridBuilder.AddAttribute(31, "ChildContent", (RenderFragment)(paymentBuilder =>
				{
					paymentBuilder.OpenComponent<MudItem>(32);
					paymentBuilder.AddComponentParameter(33, "Class", "cashInputContainer");
					paymentBuilder.AddAttribute(34, "ChildContent", (RenderFragment)(inputBuilder =>
					{
						inputBuilder.OpenComponent<MudNumericFieldExt>(35);
						// This id is what the JavaScript keyboard call in OnAfterRenderAsync looks
						// up.
						inputBuilder.AddComponentParameter(36, "UserAttributes", new Dictionary<string, object> { ["id"] = "cashInputField" });
						inputBuilder.AddComponentParameter(37, "Class", "inputColors");
						inputBuilder.AddComponentParameter(38, "Label", InputText);
						inputBuilder.AddComponentParameter(39, "DecimalValue", Income);
						// Writes typed amounts straight into Income; because the callback targets
						// this component, it re-renders, so Rest and the accept button state
						// refresh at once.
						inputBuilder.AddComponentParameter(40, "DecimalValueChanged", EventCallback.Factory.Create<decimal>(this, value => Income = value));
						inputBuilder.CloseComponent();
					}));
					paymentBuilder.CloseComponent();

					paymentBuilder.OpenComponent<MudItem>(42);
					paymentBuilder.AddComponentParameter(43, "Class", "paymentInfoContainer");
					paymentBuilder.AddAttribute(44, "ChildContent", (RenderFragment)(infoBuilder =>
					{
						infoBuilder.OpenComponent<MudText>(45);
						infoBuilder.AddComponentParameter(46, "Class", "d-inline");
						infoBuilder.AddComponentParameter(47, "Color", Color.Primary);
						infoBuilder.AddAttribute(48, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(49, "Do zapłaty")));
						infoBuilder.CloseComponent();

						infoBuilder.OpenComponent<MudText>(51);
						infoBuilder.AddComponentParameter(52, "Class", "d-inline paymentInfoConeten");
						infoBuilder.AddComponentParameter(53, "Color", Color.Primary);
						infoBuilder.AddAttribute(54, "ChildContent", (RenderFragment)(textBuilder =>
						{
							textBuilder.AddContent(55, ToPay.ToString("n2"));
							textBuilder.AddContent(56, " zł");
						}));
						infoBuilder.CloseComponent();
					}));
					paymentBuilder.CloseComponent();

					paymentBuilder.OpenComponent<MudDivider>(58);
					paymentBuilder.AddComponentParameter(59, "Class", "divider");
					paymentBuilder.CloseComponent();

					paymentBuilder.OpenComponent<MudItem>(61);
					paymentBuilder.AddComponentParameter(62, "Class", "paymentInfoContainer");
					paymentBuilder.AddAttribute(63, "ChildContent", (RenderFragment)(infoBuilder =>
					{
						infoBuilder.OpenComponent<MudText>(64);
						infoBuilder.AddComponentParameter(65, "Class", "d-inline");
						infoBuilder.AddComponentParameter(66, "Color", Color.Primary);
						infoBuilder.AddAttribute(67, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(68, "Suma wpłat")));
						infoBuilder.CloseComponent();

						infoBuilder.OpenComponent<MudText>(70);
						infoBuilder.AddComponentParameter(71, "Class", "d-inline paymentInfoConeten");
						infoBuilder.AddComponentParameter(72, "Color", Color.Primary);
						infoBuilder.AddAttribute(73, "ChildContent", (RenderFragment)(textBuilder =>
						{
							textBuilder.AddContent(74, Income.ToString("n2"));
							textBuilder.AddContent(75, " zł");
						}));
						infoBuilder.CloseComponent();
					}));
					paymentBuilder.CloseComponent();

					paymentBuilder.OpenComponent<MudItem>(77);
					paymentBuilder.AddComponentParameter(78, "Class", "paymentInfoContainer");
					paymentBuilder.AddAttribute(79, "ChildContent", (RenderFragment)(infoBuilder =>
					{
						infoBuilder.OpenComponent<MudText>(80);
						infoBuilder.AddComponentParameter(81, "Class", "d-inline");
						infoBuilder.AddComponentParameter(82, "Color", Color.Primary);
						infoBuilder.AddAttribute(83, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(84, "Reszta")));
						infoBuilder.CloseComponent();

						infoBuilder.OpenComponent<MudText>(86);
						infoBuilder.AddComponentParameter(87, "Class", "d-inline paymentInfoConeten rest");
						infoBuilder.AddAttribute(88, "ChildContent", (RenderFragment)(textBuilder =>
						{
							textBuilder.AddContent(89, Rest.ToString("n2"));
							textBuilder.AddContent(90, " zł ");
						}));
						infoBuilder.CloseComponent();
					}));
					paymentBuilder.CloseComponent();

					paymentBuilder.OpenComponent<MudItem>(92);
					paymentBuilder.AddComponentParameter(93, "Class", "acceptPaymentButtonContainer");
					paymentBuilder.AddAttribute(94, "ChildContent", (RenderFragment)(acceptBuilder =>
					{
						acceptBuilder.OpenComponent<MudButton>(95);
						acceptBuilder.AddComponentParameter(96, "Disabled", SubmitButtonDisabled);
						// The disabled state only checks the lower bound against ToPay, so the
						// upper limit is enforced inside Submit instead.
						acceptBuilder.AddComponentParameter(97, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
						acceptBuilder.AddComponentParameter(98, "FullWidth", true);
						acceptBuilder.AddComponentParameter(99, "Variant", Variant.Filled);
						acceptBuilder.AddComponentParameter(100, "Color", Color.Primary);
						acceptBuilder.AddComponentParameter(101, "Class", "d-block buttons");
						acceptBuilder.AddAttribute(102, "ChildContent", (RenderFragment)(buttonBuilder =>
						{
							buttonBuilder.OpenComponent<MudText>(103);
							buttonBuilder.AddAttribute(104, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(105, "Przyjmij płatność")));
							buttonBuilder.CloseComponent();
						}));
						acceptBuilder.CloseComponent();
					}));
					paymentBuilder.CloseComponent();
				}));
				gridBuilder.CloseComponent();
			}));
			contentBuilder.CloseComponent();
		}));
		builder.CloseComponent();

		builder.CloseElement();
	}
}
