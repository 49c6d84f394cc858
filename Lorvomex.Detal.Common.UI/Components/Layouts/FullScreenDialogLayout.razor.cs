/*
 * Renders a full-screen body for a MudBlazor dialog, showing either a loading state or the
 * caller's page. While IsLoading is true, only a centered progress circle is drawn, plus a cancel
 * button wired to OnGUSCancelledClick when ShowCancelButton is set. Otherwise a container,
 * optionally coloured by BgColor, holds a top bar with a back button and PageTitle, then the
 * caller's Content, then a footer of the caller's Buttons followed by a Footer component. The back
 * button cancels the cascaded MudDialogInstance, so the layout expects to sit inside a dialog.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.UI.Icons;
using Lorvomex.Detal.Common.UI.Interfaces;

namespace Lorvomex.Detal.Common.UI.Components.Layouts;

public class FullScreenDialogLayout : ComponentBase
{
	/// <summary>
	/// Cascaded by the enclosing MudBlazor dialog. Back dereferences it, so outside a dialog a back
	/// click throws a NullReferenceException.
	/// </summary>
	[CascadingParameter]
	public MudDialogInstance MudDialog { get; set; }

    [Parameter]
    public bool IsLoading { get; set; }

    [Parameter]
    public bool DisableBackButton { get; set; }

    [Parameter]
    public bool HideTopBar { get; set; }

    [Parameter]
    public string PageTitle { get; set; }

	[Parameter]
	public RenderFragment Content { get; set; }

    [Parameter]
    public RenderFragment Buttons { get; set; }

    [Parameter]
    public string ContentStyle { get; set; }

	[Parameter]
	public bool ShowCancelButton { get; set; }

	/// <summary>
	/// Invoked by the cancel button, which exists only while IsLoading and ShowCancelButton are
	/// both true.
	/// </summary>
	[Parameter]
	public EventCallback<MouseEventArgs> OnGUSCancelledClick { get; set; }

    [Parameter]
    public string BgColor { get; set; } = string.Empty;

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
    /// Cancels the cascaded dialog rather than navigating, so whoever awaits the dialog's result
    /// sees a cancellation.
    /// </summary>
    private void Back()
	{
		MudDialog.Cancel();
    }

	/// <summary>
	/// Builds the markup by hand. Each sequence number is a fixed constant so that Blazor's diffing
	/// can match frames between renders; reusing or computing them would break that matching.
	/// </summary>
	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "b-8qh39hks79");
		if (IsLoading)
		{
			builder.OpenComponent<MudProgressCircular>(2);
			builder.AddComponentParameter(3, "Class", "progress-center");
			builder.AddComponentParameter(4, "Size", Size.Large);
			builder.AddComponentParameter(5, "Color", Color.Primary);
			builder.AddComponentParameter(6, "Indeterminate", true);
			builder.CloseComponent();

			if (ShowCancelButton)
			{
				builder.OpenComponent<MudItem>(7);
				builder.AddComponentParameter(8, "Class", "cancelGUSButton");
				builder.AddAttribute(9, "ChildContent", (RenderFragment)(item =>
				{
					item.OpenComponent<MudButton>(10);
					item.AddComponentParameter(11, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnGUSCancelledClick));
					item.AddComponentParameter(12, "Variant", Variant.Filled);
					item.AddComponentParameter(13, "Color", Color.Primary);
					item.AddComponentParameter(14, "Class", "px-12 py-4");
					item.AddAttribute(15, "ChildContent", (RenderFragment)(button =>
					{
						button.OpenComponent<MudText>(16);
						button.AddAttribute(17, "ChildContent", (RenderFragment)(text => text.AddContent(18, "Anuluj")));
						button.CloseComponent();
					}));
					item.CloseComponent();
				}));
				builder.CloseComponent();
			}
		}
		else
		{
			builder.OpenComponent<MudItem>(19);
			builder.AddComponentParameter(20, "Class", "dialogContainer");
			// A BgColor of "#fff" yields the style "background-color: #fff", while an empty
			// BgColor passes an empty string.
			builder.AddComponentParameter(21, "Style", !string.IsNullOrEmpty(BgColor) ? "background-color: " + BgColor : "");
			builder.AddAttribute(22, "ChildContent", (RenderFragment)(container =>
			{
				if (!HideTopBar)
				{
					container.OpenComponent<MudToolBar>(23);
					container.AddComponentParameter(24, "Class", "topBarMainCointainer");
					container.AddAttribute(25, "ChildContent", (RenderFragment)(toolBar =>
					{
						toolBar.OpenComponent<MudButton>(26);
						// The back button stays in the tree when disabled; it disappears only when
						// HideTopBar is true.
						toolBar.AddComponentParameter(27, "Disabled", DisableBackButton);
						toolBar.AddComponentParameter(28, "Class", "managmentButtonColors topBarManagmentButton");
						toolBar.AddComponentParameter(29, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Back));
						toolBar.AddComponentParameter(30, "Variant", Variant.Filled);
						toolBar.AddAttribute(31, "ChildContent", (RenderFragment)(button =>
						{
							button.OpenComponent<MudIcon>(32);
							button.AddComponentParameter(33, "Icon", CustomIcons.ChevronLeft);
							button.CloseComponent();
						}));
						toolBar.CloseComponent();
						toolBar.AddMarkupContent(34, "\r\n\t\t\t\t\t");
						toolBar.OpenComponent<MudText>(35);
						toolBar.AddComponentParameter(36, "Color", Color.Primary);
						toolBar.AddComponentParameter(37, "Typo", Typo.h6);
						toolBar.AddAttribute(38, "ChildContent", (RenderFragment)(title => title.AddContent(39, PageTitle)));
						toolBar.CloseComponent();
					}));
					container.CloseComponent();
				}

				container.OpenComponent<MudItem>(40);
				// ContentStyle is passed through unchanged as the inline style of the content
				// item.
				container.AddComponentParameter(41, "Style", ContentStyle);
				container.AddAttribute(42, "ChildContent", (RenderFragment)(content => content.AddContent(43, Content)));
				container.CloseComponent();
				container.AddMarkupContent(44, "\r\n\t\t\t");
				container.OpenComponent<MudItem>(45);
				container.AddComponentParameter(46, "Class", "dialogFooterContainer");
				container.AddAttribute(47, "ChildContent", (RenderFragment)(footer =>
				{
					// Buttons are optional and come before the Footer component, which is rendered
					// in every non-loading state.
					if (Buttons != null)
					{
						footer.AddContent(48, Buttons);
					}
					footer.OpenComponent<Footer>(49);
					footer.CloseComponent();
				}));
				container.CloseComponent();
			}));
			builder.CloseComponent();
		}
		builder.CloseElement();
	}
}
