/*
 * Renders a page header bar: a left block with an optional logo image and the title text, a
 * spacer, and a right block holding whatever fragment the parent passes as RightSide.
 * BuildRenderTree builds all of this by hand from the four parameters, so the output changes only
 * when a parent re-renders with new values.
 */
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.UI.Interfaces;

namespace Lorvomex.Detal.Common.UI.Components
{
	public class Header : ComponentBase
	{
		#region Properties

		/// <summary>
		/// When true, hides the logo even if ImageSrc is set; see the check in BuildRenderTree.
		/// </summary>
		[Parameter]
		public bool ImageHidden { get; set; } = false;

		/// <summary>
		/// Defaults to a logo shipped as static content of this library. A null, empty or
		/// whitespace value also hides the image.
		/// </summary>
		[Parameter]
		public string ImageSrc { get; set; } = "_content/Lorvomex.Detal.Common.UI/images/LorvomexDetalLogo.svg";

		[Parameter]
		public string Title { get; set; }

		[Parameter]
		public RenderFragment RightSide { get; set; }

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

		#endregion

		#region Functions

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "b-1jfan7gb11");
			builder.OpenComponent<MudItem>(2);
			builder.AddComponentParameter(3, "Class", "header");
			builder.AddAttribute(4, "ChildContent", (RenderFragment)(headerBuilder =>
			{
				headerBuilder.OpenComponent<MudItem>(5);
				headerBuilder.AddComponentParameter(6, "Class", "headerLeftSide");
				headerBuilder.AddAttribute(7, "ChildContent", (RenderFragment)(leftBuilder =>
				{
					// The image appears only when both conditions hold, for example ImageSrc left
					// at its default and ImageHidden false. The title is rendered in either case.
					if (!string.IsNullOrWhiteSpace(ImageSrc) && !ImageHidden)
					{
						leftBuilder.OpenComponent<MudImage>(8);
						leftBuilder.AddComponentParameter(9, "Class", "headerImage");
						leftBuilder.AddComponentParameter(10, "Src", ImageSrc);
						leftBuilder.CloseComponent();
					}

					leftBuilder.OpenComponent<MudText>(11);
					leftBuilder.AddComponentParameter(12, "Color", Color.Dark);
					leftBuilder.AddComponentParameter(13, "Typo", Typo.h6);
					leftBuilder.AddAttribute(14, "ChildContent", (RenderFragment)(titleBuilder => titleBuilder.AddContent(15, Title)));
					leftBuilder.CloseComponent();
				}));
				headerBuilder.CloseComponent();

				// Fills the free space between the two blocks, which pushes the RightSide block to
				// the far end of the header.
				headerBuilder.OpenComponent<MudSpacer>(16);
				headerBuilder.CloseComponent();

				headerBuilder.OpenComponent<MudItem>(17);
				headerBuilder.AddComponentParameter(18, "Class", "headerRightSide");
				// A null RightSide adds no content, so the right block stays empty.
				headerBuilder.AddAttribute(19, "ChildContent", (RenderFragment)(rightBuilder => rightBuilder.AddContent(20, RightSide)));
				headerBuilder.CloseComponent();
			}));
			builder.CloseComponent();
			builder.CloseElement();
		}

		#endregion
	}
}
