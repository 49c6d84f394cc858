/*
 * Code-behind for a component that displays one company data record, given as Model. It offers
 * copy, edit and delete actions as callbacks, so the parent component decides what each action
 * does.
 */
using Microsoft.AspNetCore.Components;
using Lorvomex.Detal.Common.UI.Icons;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Common.UI.Models;
using Lorvomex.Detal.Common.UI.Services;
using Lorvomex.Detal.Common.UI.ViewModels;

namespace Lorvomex.Detal.Common.UI.Components
{
	public partial class CompanyPosition
    {

        [Inject] private Application.Interfaces.IReceiptQueueService ReceiptQueue { get; set; }
        [Inject] private IOSKService OSKService { get; set; }
        [Inject] private INavigationService NavigationService { get; set; }
        [Inject] private IWaiterService WaiterService { get; set; }
        [Inject] private IDialogMessageService DialogMessageService { get; set; }
        [Inject] private MediatR.IMediator Mediator { get; set; }
        [Inject] private IBarcodeScannerService BarcodeScanner { get; set; }
        [Inject] private IWebApplicationStyleSupplier StyleSupplier { get; set; }

        [Parameter]
        public CompanyDataModel Model{ get; set; }
        /// <summary>
        /// Each callback carries the company record, so the parent's handler gets the affected
        /// record directly without a separate lookup.
        /// </summary>
        [Parameter]
        public EventCallback<CompanyDataModel> OnCopyClick { get; set; }
        [Parameter]
        public EventCallback<CompanyDataModel> OnEditClick { get; set; }

        /// <summary>
        /// Deletion is only raised to the parent; this component does not remove the record itself.
        /// </summary>
        [Parameter]
        public EventCallback<CompanyDataModel> OnDeleteClick { get; set; }

    }
}
