/*
 * Code-behind for a Blazor component that takes a list of partial-return positions from its parent
 * and gets eight services by dependency injection. It declares no methods, so these members are
 * used only by other parts of the same partial class.
 */
using MediatR;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.UI.Components.Collections;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Common.UI.ViewModels;

namespace Lorvomex.Detal.Common.UI.Components
{
    public partial class PartialReturnSaleDocumentList : ComponentBase
    {
        /// <summary>
        /// Set by the parent and has no default, so it stays null until a list is passed in.
        /// </summary>
        [Parameter]
        public List<PartialReturnSaleDocumentPositionsViewModel> Positions { get; set; }

        /// <summary>
        /// Injected members are private, so a parent cannot set them. The container fills them
        /// before the component first renders.
        /// </summary>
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
    }
}
