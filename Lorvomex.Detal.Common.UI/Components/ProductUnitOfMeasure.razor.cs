/*
 * Code-behind for a Blazor component that declares only properties: the product details view
 * model, cascaded from an ancestor, and eight injected services, all set by Blazor before first
 * render.
 */
namespace Lorvomex.Detal.Common.UI.Components
{
    using MediatR;
    using Microsoft.AspNetCore.Components;
    using Lorvomex.Detal.Common.Application.Interfaces;
    using Lorvomex.Detal.Common.UI.Interfaces;
    using Lorvomex.Detal.Common.UI.ViewModels;

    public partial class ProductUnitOfMeasure
    {
        /// <summary>
        /// Matched by type, since no name is given; stays null when no ancestor cascades one.
        /// </summary>
        [CascadingParameter]
        public ProductDetailsViewModel ProductDetail { get; set; }

        /// <summary>
        /// Every injected service must be registered, or rendering fails with an exception.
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
