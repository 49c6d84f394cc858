/*
 * Renders one sale document as a single row card: an icon, the document code and issue date, then
 * an optional contractor block, the gross value and a return button. BuildRenderTree builds the
 * outer paper and grid, and the three Render methods fill that grid's columns in order. All
 * visible data comes from Model, which must be set before rendering because every column reads it
 * without a null check. The return button's only job is to hand Model back through OnReturnClick,
 * so the parent decides what a return does.
 */
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Common.UI.ViewModels;

namespace Lorvomex.Detal.Common.UI.Components.Collections;

public class SaleDocumentistPosition : ComponentBase
{
	/// <summary>
	/// SVG path markup, not a URL or an icon name; MudIcon renders this string inline as the icon's
	/// content.
	/// </summary>
	private const string DocumentIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 3H5c-1.1 0-2 .9-2 2v14c0 1.1.9 2 2 2h14c1.1 0 2-.9 2-2V5c0-1.1-.9-2-2-2zm-5 14H7v-2h7v2zm3-4H7v-2h10v2zm0-4H7V7h10v2z\"/>";

	/// <summary>
	/// Read on every render without a null check, so a parent that omits it gets a
	/// NullReferenceException in the info column.
	/// </summary>
	[Parameter]
	public SaleDocumentsViewModel Model { get; set; }

	/// <summary>
	/// If no handler is bound, the button click completes without doing anything.
	/// </summary>
	[Parameter]
	public EventCallback<SaleDocumentsViewModel> OnReturnClick { get; set; }

	[Parameter]
	public string IconStyle { get; set; }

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
	/// Sequence numbers are hard-coded so Blazor's diff can match frames across renders. Each
	/// source position keeps one fixed number, and the numbers run on across the helper methods
	/// (0–8 here, 9–18, 20–35, 37–88) so no two positions share one.
	/// </summary>
	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "div");
		// An attribute with a name and no value, placed on the outer div; stylesheet rules that
		// select on this attribute apply to this component's markup.
		builder.AddAttribute(1, "b-m8w5kayk9s");
		builder.OpenComponent<MudPaper>(2);
		builder.AddComponentParameter(3, "Class", "sale-document");
		builder.AddComponentParameter(4, "Elevation", 0);
		builder.AddAttribute(5, "ChildContent", (RenderFragment)(paper =>
		{
			paper.OpenComponent<MudGrid>(6);
			paper.AddComponentParameter(7, "Class", "d-flex justify-center align-center grid-container");
			paper.AddAttribute(8, "ChildContent", (RenderFragment)(grid =>
			{
				// The three columns use xs widths 1, 4 and 7, which add up to the 12-column
				// MudGrid row, so the card fills one full row.
				RenderIconColumn(grid);
				// Whitespace markup between columns only preserves spacing between the rendered
				// elements and carries no data.
				grid.AddMarkupContent(19, "\r\n\r\n\t\t\t");
				RenderInfoColumn(grid);
				grid.AddMarkupContent(36, "\r\n\r\n\t\t\t");
				RenderDetailsColumn(grid);
			}));
			paper.CloseComponent();
		}));
		builder.CloseComponent();
		builder.CloseElement();
	}

	private void RenderIconColumn(RenderTreeBuilder grid)
	{
		grid.OpenComponent<MudItem>(9);
		grid.AddComponentParameter(10, "xs", 1);
		grid.AddComponentParameter(11, "Class", "d-flex justify-center align-center");
		grid.AddAttribute(12, "ChildContent", (RenderFragment)(item =>
		{
			item.OpenComponent<MudIcon>(13);
			item.AddComponentParameter(14, "Style", IconStyle);
			item.AddComponentParameter(15, "Class", "d-inline icon-content");
			item.AddComponentParameter(16, "Size", Size.Large);
			item.AddComponentParameter(17, "Icon", DocumentIcon);
			item.AddComponentParameter(18, "Color", Color.Primary);
			item.CloseComponent();
		}));
		grid.CloseComponent();
	}

	private void RenderInfoColumn(RenderTreeBuilder grid)
	{
		grid.OpenComponent<MudItem>(20);
		grid.AddComponentParameter(21, "xs", 4);
		grid.AddComponentParameter(22, "Class", " sale-document-info sale-document-page");
		grid.AddAttribute(23, "ChildContent", (RenderFragment)(item =>
		{
			item.OpenComponent<MudText>(24);
			item.AddComponentParameter(25, "Class", "d-block");
			item.AddComponentParameter(26, "Color", Color.Secondary);
			item.AddAttribute(27, "ChildContent", (RenderFragment)(text => text.AddContent(28, Model.Code)));
			item.CloseComponent();
			item.AddMarkupContent(29, "\r\n\t\t\t\t");
			item.OpenComponent<MudText>(30);
			item.AddComponentParameter(31, "Typo", Typo.body2);
			item.AddComponentParameter(32, "Class", "d-inline");
			item.AddComponentParameter(33, "Color", Color.Dark);
			// The explicit pattern gives a fixed year-month-day order with hyphens, whatever the
			// current culture's date settings are.
			item.AddAttribute(34, "ChildContent", (RenderFragment)(text => text.AddContent(35, Model.IssueDate.ToString("yyyy-MM-dd"))));
			item.CloseComponent();
		}));
		grid.CloseComponent();
	}

	/// <summary>
	/// Nests a second grid whose items use widths 5, 3 and 4, which again add up to 12, so
	/// contractor, value and button line up across all rows.
	/// </summary>
	private void RenderDetailsColumn(RenderTreeBuilder grid)
	{
		grid.OpenComponent<MudItem>(37);
		grid.AddComponentParameter(38, "xs", 7);
		grid.AddComponentParameter(39, "Class", "d-inline");
		grid.AddAttribute(40, "ChildContent", (RenderFragment)(item =>
		{
			item.OpenComponent<MudGrid>(41);
			item.AddComponentParameter(42, "Class", "align-center sale-document-grid");
			item.AddAttribute(43, "ChildContent", (RenderFragment)(details =>
			{
				// When ContractorCode is null or empty, ContractorName is not shown, even if it
				// has a value.
				if (!string.IsNullOrEmpty(Model.ContractorCode))
				{
					details.OpenComponent<MudItem>(44);
					details.AddComponentParameter(45, "xs", 5);
					details.AddComponentParameter(46, "Class", "d-inline sale-document-contractor");
					details.AddAttribute(47, "ChildContent", (RenderFragment)(contractor =>
					{
						contractor.OpenComponent<MudText>(48);
						contractor.AddComponentParameter(49, "Color", Color.Info);
						contractor.AddComponentParameter(50, "Class", "d-block");
						contractor.AddAttribute(51, "ChildContent", (RenderFragment)(text => text.AddContent(52, "Kontrahent")));
						contractor.CloseComponent();
						contractor.AddMarkupContent(53, "\r\n\t\t\t\t\t\t\t");
						contractor.OpenComponent<MudText>(54);
						contractor.AddComponentParameter(55, "Class", "d-block");
						contractor.AddComponentParameter(56, "Color", Color.Secondary);
						contractor.AddAttribute(57, "ChildContent", (RenderFragment)(text => text.AddContent(58, Model.ContractorName)));
						contractor.CloseComponent();
					}));
					details.CloseComponent();
				}
				else
				{
					// An empty item with the same width 5 keeps the value and button columns in
					// the same place as on rows that show a contractor. Its own sequence range
					// (59–61) lets the diff treat it as a different frame from the filled branch
					// when ContractorCode changes.
					details.OpenComponent<MudItem>(59);
					details.AddComponentParameter(60, "xs", 5);
					details.AddComponentParameter(61, "Class", "d-inline sale-document-contractor");
					details.CloseComponent();
				}

				details.OpenComponent<MudItem>(62);
				details.AddComponentParameter(63, "xs", 3);
				details.AddComponentParameter(64, "Class", "d-inline sale-document-value");
				details.AddAttribute(65, "ChildContent", (RenderFragment)(value =>
				{
					value.OpenComponent<MudText>(66);
					value.AddComponentParameter(67, "Color", Color.Info);
					value.AddComponentParameter(68, "Class", "d-block");
					value.AddAttribute(69, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(70, "Wartość dokumentu")));
					value.CloseComponent();
					value.AddMarkupContent(71, "\r\n\t\t\t\t\t\t");
					value.OpenComponent<MudText>(72);
					value.AddComponentParameter(73, "Class", "d-block");
					value.AddComponentParameter(74, "Color", Color.Secondary);
					value.AddAttribute(75, "ChildContent", (RenderFragment)(text =>
					{
						// "N2" uses the current culture, so 1234.5 becomes "1,234.50" under en-US
						// but "1 234,50" under pl-PL; the currency suffix is appended as fixed
						// text.
						text.AddContent(76, Model.GrossValue.ToString("N2"));
						text.AddMarkupContent(77, " ZŁ");
					}));
					value.CloseComponent();
				}));
				details.CloseComponent();

				details.OpenComponent<MudItem>(78);
				details.AddComponentParameter(79, "xs", 4);
				details.AddComponentParameter(80, "Class", "d-inline");
				details.AddAttribute(81, "ChildContent", (RenderFragment)(action =>
				{
					action.OpenComponent<MudButton>(82);
					// Passing this as the receiver makes Blazor re-render this component after the
					// parent's handler finishes. The lambda reads Model when clicked, not when
					// rendered.
					action.AddComponentParameter(83, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnReturnClick.InvokeAsync(Model)));
					action.AddComponentParameter(84, "FullWidth", true);
					action.AddComponentParameter(85, "Color", Color.Primary);
					action.AddComponentParameter(86, "Variant", Variant.Filled);
					action.AddAttribute(87, "ChildContent", (RenderFragment)(text => text.AddContent(88, "Zwrot")));
					action.CloseComponent();
				}));
				details.CloseComponent();
			}));
			item.CloseComponent();
		}));
		grid.CloseComponent();
	}
}
