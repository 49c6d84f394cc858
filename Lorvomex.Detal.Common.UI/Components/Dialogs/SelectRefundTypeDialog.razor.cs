/*
 * A MudBlazor dialog, built in code rather than markup, that shows the refund amount, lets the
 * user pick card or cash, and closes with the chosen RefundType. Confirm runs Validate first. A
 * failed check writes RefundTypeErrorText, which the select renders as its error, and the dialog
 * stays open. Confirm on success and Cancel both close through the cascaded MudDialog and then
 * hide the waiter, so the component only works when it is opened through the MudBlazor dialog
 * host.
 */
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.UI.Icons;
using Lorvomex.Detal.Common.UI.Interfaces;
using static Lorvomex.Detal.Server.Shared.WellKnown.AppEnums;

namespace Lorvomex.Detal.Common.UI.Components.Dialogs;
public class SelectRefundTypeDialog : ComponentBase {
	#region Injected Services

	[Inject] private IReceiptQueueService ReceiptQueue { get; set; } = null!;
	[Inject] private IOSKService OSKService { get; set; } = null!;
	[Inject] private INavigationService NavigationService { get; set; } = null!;
	[Inject] private IWaiterService WaiterService { get; set; } = null!;
	[Inject] private IDialogMessageService DialogMessageService { get; set; } = null!;
	[Inject] private IPaymentService PaymentService { get; set; } = null!;
	[Inject] private IMediator Mediator { get; set; } = null!;
	[Inject] private IBarcodeScannerService BarcodeScanner { get; set; } = null!;
	[Inject] private IWebApplicationStyleSupplier StyleSupplier { get; set; } = null!;

	#endregion

	#region Parameters
	/// <summary>
	/// Amount shown in the message only; it does not affect validation or the result.
	/// </summary>
	[Parameter] public decimal RefundValue { get; set; } = 0;
	/// <summary>
	/// Cascaded by the MudBlazor dialog provider; Confirm and Cancel call it directly, so it must
	/// be present before either button is clicked.
	/// </summary>
	[CascadingParameter] public MudDialogInstance MudDialog { get; set; } = null!;
	#endregion

	#region Properties
	/// <summary>
	/// Starts as Card, so card is preselected when the dialog opens. The select's ValueChanged
	/// callback writes the user's choice back here, and Confirm returns this value.
	/// </summary>
	public RefundType RefundType { get; set; } = RefundType.Card;
	/// <summary>
	/// Any non-empty value puts the select into its error state. Validate sets it to null on
	/// success, and the IsNullOrEmpty check treats null the same as empty.
	/// </summary>
	public string RefundTypeErrorText { get; set; } = string.Empty;

	#endregion

	#region Methods
	/// <summary>
	/// On failure, StateHasChanged re-renders so the new error text appears, and the dialog stays
	/// open. On success, the caller gets a DialogResult.Ok whose data is the selected RefundType.
	/// </summary>
	public void Confirm() {
		if(!Validate()) {
			StateHasChanged();
			return;
		}
		MudDialog.Close(DialogResult.Ok<RefundType>(RefundType));
		WaiterService.HideWaiter();
		StateHasChanged();
	}
	/// <summary>
	/// Cancel does not run Validate, so closing the dialog works even while the terminal is
	/// disconnected.
	/// </summary>
	public void Cancel() {
		MudDialog.Cancel();
		WaiterService.HideWaiter();
		StateHasChanged();
	}
	#endregion
	#region Rendering
	/// <summary>
	/// All four helpers write into the same child-content builder, so each one uses its own
	/// sequence range (10s, 20s, 30s, 40s) to keep frame numbers unique within that fragment.
	/// Nested RenderFragments get their own builder, so they start again at 0.
	/// </summary>
	protected override void BuildRenderTree(RenderTreeBuilder builder) {
		builder.OpenElement(0, "div");
		builder.OpenComponent<MudItem>(1);
		builder.AddComponentParameter(2, "Class", "mainDialog mainDialogWithAdditional");
		builder.AddAttribute(3, "ChildContent", (RenderFragment)(content => {
			BuildHeader(content);
			BuildMessage(content);
			BuildRefundTypeSelect(content);
			BuildButtons(content);
		}));
		builder.CloseComponent();
		builder.CloseElement();
	}

	private void BuildHeader(RenderTreeBuilder builder) {
		builder.OpenComponent<MudText>(10);
		builder.AddComponentParameter(11, "Color", Color.Primary);
		builder.AddComponentParameter(12, "Class", "headerTextLabel");
		builder.AddAttribute(13, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Potwierdź operację")));
		builder.CloseComponent();
	}

	private void BuildMessage(RenderTreeBuilder builder) {
		builder.OpenComponent<MudItem>(20);
		builder.AddComponentParameter(21, "Class", "container");
		builder.AddAttribute(22, "ChildContent", (RenderFragment)(container => {
			container.OpenComponent<MudItem>(0);
			container.AddComponentParameter(1, "Class", "dialogIcon");
			container.AddAttribute(2, "ChildContent", (RenderFragment)(icon => {
				icon.OpenComponent<MudIcon>(0);
				icon.AddComponentParameter(1, "Icon", CustomIcons.Info);
				icon.CloseComponent();
			}));
			container.CloseComponent();

			container.OpenComponent<MudItem>(3);
			container.AddComponentParameter(4, "Class", "textLabel");
			container.AddAttribute(5, "ChildContent", (RenderFragment)(label => {
				label.OpenComponent<MudText>(0);
				label.AddComponentParameter(1, "Color", Color.Secondary);
				label.AddComponentParameter(2, "Class", "textSize");
				label.AddAttribute(3, "ChildContent", (RenderFragment)(text => {
					text.AddContent(0, "Zwrot na kwotę ");
					// Formatted with the current culture and two decimals; for example, 150
					// renders as 150.00, with the decimal separator depending on the culture.
					text.AddContent(1, RefundValue.ToString("N2"));
					text.AddContent(2, " zł, Czy na pewno dokonać zwrotu?");
				}));
				label.CloseComponent();
			}));
			container.CloseComponent();
		}));
		builder.CloseComponent();
	}

	private void BuildRefundTypeSelect(RenderTreeBuilder builder) {
		builder.OpenComponent<MudItem>(30);
		builder.AddComponentParameter(31, "Class", "mud-select-reason");
		builder.AddAttribute(32, "ChildContent", (RenderFragment)(content => {
			content.OpenComponent<MudText>(0);
			content.AddComponentParameter(1, "Color", Color.Primary);
			content.AddComponentParameter(2, "Class", "textSize");
			content.AddAttribute(3, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Wybierz typ zwrotu")));
			content.CloseComponent();

			content.OpenComponent<MudSelect<RefundType>>(4);
			content.AddComponentParameter(5, "FullWidth", false);
			content.AddComponentParameter(6, "Label", "Typ zwrotu");
			content.AddComponentParameter(7, "TransformOrigin", Origin.TopCenter);
			content.AddComponentParameter(8, "AnchorOrigin", Origin.BottomCenter);
			content.AddComponentParameter(9, "Class", "inputColors inputTextField");
			content.AddComponentParameter(10, "AdornmentIcon", CustomIcons.ChevronDown);
			content.AddComponentParameter(11, "Underline", false);
			content.AddComponentParameter(12, "Variant", Variant.Text);
			// The error flag comes from the text alone, so clearing RefundTypeErrorText also
			// clears the red state on the next render.
			content.AddComponentParameter(13, "Error", !string.IsNullOrEmpty(RefundTypeErrorText));
			content.AddComponentParameter(14, "ErrorText", RefundTypeErrorText);
			content.AddComponentParameter(15, "Value", RefundType);
			// Together with Value this forms a manual two-way binding. Because the callback is
			// created with this as receiver, the component re-renders after the assignment, so the
			// select and RefundType stay in sync.
			content.AddComponentParameter(16, "ValueChanged", EventCallback.Factory.Create<RefundType>(this, value => { RefundType = value; }));
			// Only Card and Cash are offered, so the user can never pick any other enum member
			// here.
			content.AddAttribute(17, "ChildContent", (RenderFragment)(items => {
				items.OpenComponent<MudSelectItem<RefundType>>(0);
				items.AddComponentParameter(1, "Value", RefundType.Card);
				items.AddAttribute(2, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Karta")));
				items.CloseComponent();

				items.OpenComponent<MudSelectItem<RefundType>>(3);
				items.AddComponentParameter(4, "Value", RefundType.Cash);
				items.AddAttribute(5, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Gotówka")));
				items.CloseComponent();
			}));
			content.CloseComponent();
		}));
		builder.CloseComponent();
	}

	private void BuildButtons(RenderTreeBuilder builder) {
		builder.OpenComponent<MudItem>(40);
		builder.AddComponentParameter(41, "xs", 12);
		builder.AddAttribute(42, "ChildContent", (RenderFragment)(content => {
			content.OpenComponent<MudButton>(0);
			// The parameterless Confirm method is wrapped as a MouseEventArgs callback; the event
			// arguments are discarded.
			content.AddComponentParameter(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Confirm));
			content.AddComponentParameter(2, "Color", Color.Primary);
			content.AddComponentParameter(3, "Variant", Variant.Outlined);
			content.AddComponentParameter(4, "Class", "button optionButtons paymentsButtons");
			content.AddAttribute(5, "ChildContent", (RenderFragment)(button => {
				button.OpenComponent<MudText>(0);
				button.AddAttribute(1, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Tak")));
				button.CloseComponent();
			}));
			content.CloseComponent();

			content.OpenComponent<MudButton>(6);
			content.AddComponentParameter(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
			content.AddComponentParameter(8, "Color", Color.Primary);
			content.AddComponentParameter(9, "Variant", Variant.Filled);
			content.AddComponentParameter(10, "Class", "button optionButtons paymentsButtons");
			content.AddAttribute(11, "ChildContent", (RenderFragment)(button => {
				button.OpenComponent<MudText>(0);
				button.AddAttribute(1, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Nie")));
				button.CloseComponent();
			}));
			content.CloseComponent();
		}));
		builder.CloseComponent();
	}
	#endregion
	#region Helpers
	private bool Validate() {
		// Catches a value outside the declared enum members, for example an integer cast assigned
		// through the public RefundType setter. Choices made in the select always pass this check.
		if(!Enum.IsDefined(typeof(RefundType), RefundType)) {
			RefundTypeErrorText = "Typ zwrotu jest wymagany";
			return false;
		}

		// A card refund needs a connected payment terminal. Cash skips this check, so a cash
		// refund can be confirmed even with no terminal.
		if(RefundType == RefundType.Card && !PaymentService.IsConnected) {
			RefundTypeErrorText = "Brak połączenia z terminalem płatniczym.";
			return false;
		} 

		// Cleared only after both checks pass, so an earlier error disappears once the user
		// corrects the choice and confirms again.
		RefundTypeErrorText = null;
		return true;
	}
	#endregion
}
