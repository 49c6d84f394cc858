/*
 * Renders one sale document position and connects it to the on-screen keyboard service. After the
 * first render it subscribes to keyboard events, and Dispose removes those handlers. When the
 * numeric keyboard opens for this row's quantity field while the scale is open, the keyboard gets
 * an extra action that opens the model's scale dialog. ShowDiscount turns the discount editor on,
 * ChangeDiscountValuePercent feeds it, and it is switched off again when the keyboard hides unless
 * a percent above zero was entered. The navigation service opens the product details page.
 */
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.Infrastructure.Interfaces;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Common.UI.ViewModels;
using MudBlazor;
using Microsoft.AspNetCore.Components;
using Lorvomex.Detal.Common.UI.Components.Inputs;
using Lorvomex.Detal.Common.UI.Icons;
using Lorvomex.Detal.Common.UI.Models;
using MediatR;
using Microsoft.JSInterop;

namespace Lorvomex.Detal.Common.UI.Components
{
    public partial class SaleDocumentPosition : ComponentBase, IDisposable
    {
        [Inject]
        private IReceiptQueueService ReceiptQueue { get; set; }
        [Inject]
        protected IJSRuntime JS { get; set; }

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

        [Inject]
        public IDetalScaleService ScaleService { get; set; }

        [Parameter]
        public EventCallback<SaleDocumentPositionViewModel> OnRemoveClick { get; set; }

        [Parameter]
        public string BgColor { get; set; }

        [Parameter]
        public SaleDocumentPositionViewModel Model { get; set; }
        [Parameter]
        public bool CanSetDiscount { get; set; }
        [Parameter]
        public bool CanRemovePosition { get; set; }
        [Parameter]
        public bool CanSetPrice { get; set; }

        /// <summary>
        /// Element id passed to the OSK script calls in ShowDiscount. It stays fixed for the
        /// component's lifetime.
        /// </summary>
        private readonly Guid id = Guid.NewGuid();
        /// <summary>
        /// Per-instance id for the quantity field, so the keyboard handler can tell this row's
        /// field apart from those of other rows, which receive the same event.
        /// </summary>
        private string quantityFieldId = $"q_{Guid.NewGuid()}";
        private bool isDisposed = false;

        private string productClass
        {
            get
            {
                // A null Model gives the plain "product" class. The "newlyAdded" class is added
                // only when the flag is true.
                return (Model?.NewlyAdded ?? false) ? "product newlyAdded" : "product";
            }
        }

        private void OpenProductDetails(SaleDocumentPositionViewModel model)
        {

            // The details page gets a quantity of 1, not the position's quantity, and the weight
            // flag is copied from the position.
            ProductViewModel product = new ProductViewModel()
            {
                ProductId = model.ProductId,
                ProductName = model.ProductName,
                Quantity = 1,
                UnitOfMeasure = model.UnitOfMeasure,
                IsWeightUnitOfMeasure = model.IsWeightPosition
            };

            NavigationService.Navigate(ApplicationPage.ProductDetails, new Dictionary<string, object>
            {
                { "Product", product }
            });
        }

        protected override void OnAfterRender(bool firstRender)
        {
            // Subscribing only on the first render adds one handler per instance, and Dispose
            // removes exactly that one.
            if (firstRender)
            {
                OSKService.KeyboardHiden += OSKService_KeyboardHiden;
                OSKService.NumericKeyboardShowing += OSKService_NumericKeyboardShowing;
            }
        }

        private void OSKService_NumericKeyboardShowing(string elementId, KeyboardShowingOptions options)
        {
            // Every instance receives this event for every numeric field, so it returns unless the
            // field is its own quantity field and the scale reports open.
            if (elementId != quantityFieldId || !ScaleService.IsOpen())
            {
                return;
            }

            options.ShowAdditionAction = true;
            options.AdditionalActionText = "Ważenie";
            options.AdditionalActionIcon = @"<g><rect fill=""none"" height=""24"" width=""24""/></g><g><path d=""M14,11V8c4.56-0.58,8-3.1,8-6H2c0,2.9,3.44,5.42,8,6l0,3c-3.68,0.73-8,3.61-8,11h6v-2H4.13c0.93-6.83,6.65-7.2,7.87-7.2 s6.94,0.37,7.87,7.2H16v2h6C22,14.61,17.68,11.73,14,11z M12,22c-1.1,0-2-0.9-2-2c0-0.55,0.22-1.05,0.59-1.41 C11.39,17.79,16,16,16,16s-1.79,4.61-2.59,5.41C13.05,21.78,12.55,22,12,22z""/></g>";
            // The extra keyboard action calls the model's ShowScaleDialog within this component's
            // context.
            options.AdditionalActionClick = EventCallback.Factory.Create(this, Model.ShowScaleDialog);
        }

        private async Task ShowDiscount()
        {
            Model.Discount = true;

            // Re-rendering first makes the discount input part of the markup before the scripts
            // try to open the keyboard for it.
            StateHasChanged();

            // The 50 ms pause gives that render time to reach the page before the scripts look up
            // the field by id.
            await Task.Delay(50).ContinueWith(async _ =>
            {
                await JS.InvokeVoidAsync("OSK.showNumericKeyboardForField", id);
                await JS.InvokeVoidAsync("OSK.selectInput", id);
            });
        }

        private void ChangeDiscountValuePercent(string val)
        {
            // A failed parse leaves 0, so "15%" gives 15 and "abc" gives 0.
            int.TryParse(val.Replace("%", ""), out int outval);

            Model.DiscountValuePercent = outval;
        }

        private void OSKService_KeyboardHiden()
        {
            // Closing the keyboard with 0 percent, for example after an empty entry, hides the
            // discount again.
            Model.Discount = Model.DiscountValuePercent > 0;
        }

        protected virtual void Dispose(bool disposing)
        {
            // Repeated Dispose calls return here, so the handlers are removed at most once.
            if (isDisposed)
            {
                return;
            }

            if (disposing)
            {
                // Removing the handlers stops the service from calling back into a row that is
                // gone.
                OSKService.KeyboardHiden -= OSKService_KeyboardHiden;
                OSKService.NumericKeyboardShowing -= OSKService_NumericKeyboardShowing;
            }

            isDisposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
