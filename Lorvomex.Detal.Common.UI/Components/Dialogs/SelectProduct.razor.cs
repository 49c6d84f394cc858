/*
 * Dialog code-behind that lets the user pick one product from a list the caller passes in through
 * the Products parameter. The pick goes back as the dialog's Ok result. Submit closes the cascaded
 * MudDialog with the chosen ProductViewModel as the result data, so the caller reads the choice
 * from the dialog result.
 */
using AutoMapper;
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using MudBlazor.Services;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.Application.WellKnown;
using Lorvomex.Detal.Common.UI.Icons;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Common.UI.ViewModels;
using Lorvomex.Detal.Server.Application;
using Lorvomex.Detal.Server.Application.Features.Products.Queries;

namespace Lorvomex.Detal.Common.UI.Components.Dialogs;

public partial class SelectProduct
{
	#region Properties

	[CascadingParameter] public MudDialogInstance MudDialog { get; set; }
	[Inject] IReceiptQueueService ReceiptQueue { get; set; }
	[Inject] IOSKService OSKService { get; set; }
	[Inject] INavigationService NavigationService { get; set; }
	[Inject] IWaiterService WaiterService { get; set; }
	[Inject] IDialogMessageService DialogMessageService { get; set; }
	[Inject] IMediator Mediator { get; set; }
	[Inject] protected IMapper Mapper { get; set; }
	[Inject] IBarcodeScannerService BarcodeScanner { get; set; }
	[Inject] IWebApplicationStyleSupplier StyleSupplier { get; set; }
	[Inject] public ICurrentCompanyService CurrentCompanyService { get; set; }
	/// <summary>
	/// The caller fills this when it opens the dialog. The code here never loads, sorts or changes
	/// it.
	/// </summary>
	[Parameter] public List<ProductViewModel> Products { get; set; }

	#endregion

	#region Methods

	/// <summary>
	/// A null selection is passed through unchanged as the result data. Unlike the conversion
	/// dialog, this does not hide the waiter after closing.
	/// </summary>
	void Submit(ProductViewModel selected)
	{
		MudDialog.Close(DialogResult.Ok(selected));
	}
	#endregion
}
