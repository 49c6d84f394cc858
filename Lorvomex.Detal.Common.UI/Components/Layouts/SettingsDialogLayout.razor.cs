/*
 * Renders the layout for settings dialogs: a spinner while IsLoading, otherwise a paper top bar
 * with the product logo and PageTitle, the caller's Content, and a footer of optional Buttons
 * followed by a Footer component. After that block, whatever IsLoading is, it emits a style
 * element whose rule sizes the dialogContentContainer class from ContainerWidth and
 * ContainerHeight.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.UI.Interfaces;

namespace Lorvomex.Detal.Common.UI.Components.Layouts;

public class SettingsDialogLayout : ComponentBase
{
	[CascadingParameter]
	public MudDialogInstance MudDialog { get; set; }

	[Parameter]
	public bool IsLoading { get; set; }

	[Parameter]
	public string PageTitle { get; set; }

	[Parameter]
	public RenderFragment Content { get; set; }

	[Parameter]
	public RenderFragment Buttons { get; set; }

	/// <summary>
	/// Inserted as the CSS width value of the content container, so it needs to be a CSS length or
	/// keyword such as "auto" or "600px".
	/// </summary>
	[Parameter]
	public string ContainerWidth { get; set; } = "auto";

	/// <summary>
	/// Same as ContainerWidth but for height; the default "auto" lets the content decide.
	/// </summary>
	[Parameter]
	public string ContainerHeight { get; set; } = "auto";

	[Inject]
	IReceiptQueueService ReceiptQueue { get; set; }

	[Inject]
	IOSKService OSKService { get; set; }

	[Inject]
	INavigationService NavigationService { get; set; }

	[Inject]
	IWaiterService WaiterService { get; set; }

	[Inject]
	IDialogMessageService DialogMessageService { get; set; }

	[Inject]
	MediatR.IMediator Mediator { get; set; }

	[Inject]
	IBarcodeScannerService BarcodeScanner { get; set; }

	[Inject]
	IWebApplicationStyleSupplier StyleSupplier { get; set; }

	/// <summary>
	/// Sequence numbers are constants, as in any hand-built render tree. They continue past the
	/// main div so that the style element's frames stay distinct.
	/// </summary>
	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "b-ssmwtskbid");
		// There is no cancel option here: while loading, only the spinner is drawn, and the style
		// element below is still emitted.
		if (IsLoading)
		{
			builder.OpenComponent<MudProgressCircular>(2);
			builder.AddComponentParameter(3, "Class", "progress-center");
			builder.AddComponentParameter(4, "Size", Size.Large);
			builder.AddComponentParameter(5, "Color", Color.Primary);
			builder.AddComponentParameter(6, "Indeterminate", true);
			builder.CloseComponent();
		}
		else
		{
			builder.OpenComponent<MudItem>(7);
			builder.AddComponentParameter(8, "Class", "dialogContainer");
			builder.AddAttribute(9, "ChildContent", (RenderFragment)(container =>
			{
				container.OpenComponent<MudPaper>(10);
				container.AddComponentParameter(11, "Elevation", 0);
				container.AddComponentParameter(12, "Class", "topBarMainCointainer");
				container.AddAttribute(13, "ChildContent", (RenderFragment)(paper =>
				{
					paper.OpenComponent<MudToolBar>(14);
					paper.AddComponentParameter(15, "Class", "topBarMainCointainer");
					paper.AddAttribute(16, "ChildContent", (RenderFragment)(toolBar =>
					{
						toolBar.OpenComponent<MudImage>(17);
						toolBar.AddComponentParameter(18, "Class", "topBarMenuImage");
						// Static web asset path under this library's _content prefix, so the image
						// has to stay in the library's wwwroot under this name.
						toolBar.AddComponentParameter(19, "Src", "_content/Lorvomex.Detal.Common.UI/images/LorvomexDetalLogo.svg");
						toolBar.CloseComponent();
						toolBar.AddMarkupContent(20, "\r\n                    ");
						toolBar.OpenComponent<MudText>(21);
						toolBar.AddComponentParameter(22, "Class", "topBarMenuText");
						toolBar.AddComponentParameter(23, "Typo", Typo.h6);
						toolBar.AddComponentParameter(24, "Color", Color.Dark);
						toolBar.AddAttribute(25, "ChildContent", (RenderFragment)(title => title.AddContent(26, PageTitle)));
						toolBar.CloseComponent();
					}));
					paper.CloseComponent();
				}));
				container.CloseComponent();
				container.AddMarkupContent(27, "\r\n            ");
				container.OpenComponent<MudItem>(28);
				// This class name is the selector of the rule in the style element, which is how
				// ContainerWidth and ContainerHeight reach this item.
				container.AddComponentParameter(29, "Class", "dialogContentContainer");
				container.AddAttribute(30, "ChildContent", (RenderFragment)(content => content.AddContent(31, Content)));
				container.CloseComponent();
				container.AddMarkupContent(32, "\r\n            ");
				container.OpenComponent<MudItem>(33);
				container.AddComponentParameter(34, "Class", "dialogFooterContainer");
				container.AddAttribute(35, "ChildContent", (RenderFragment)(footer =>
				{
					if (Buttons != null)
					{
						footer.AddContent(36, Buttons);
					}
					footer.OpenComponent<Footer>(37);
					footer.CloseComponent();
				}));
				container.CloseComponent();
			}));
			builder.CloseComponent();
		}
		builder.CloseElement();
		builder.AddMarkupContent(38, "\r\n");
		builder.OpenElement(39, "style");
		builder.AddAttribute(40, "b-ssmwtskbid");
		builder.AddMarkupContent(41, "\r\n    .dialogContentContainer{\r\n        width: ");
		// With the defaults, the emitted rule reads width: auto; height: auto;.
		builder.AddContent(42, ContainerWidth);
		builder.AddMarkupContent(43, ";\r\n        height: ");
		builder.AddContent(44, ContainerHeight);
		builder.AddMarkupContent(45, ";\r\n    }\r\n    \r\n");
		builder.CloseElement();
	}
}
