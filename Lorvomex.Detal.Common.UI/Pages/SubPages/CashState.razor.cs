/*
 * Code-behind for a cash state entry page that keeps the entered amount as text. The text is
 * parsed into a decimal only when it is read, and that value decides whether the submit button is
 * enabled. A loading flag is set and cleared around a short synchronous pause during
 * initialization.
 */
using Microsoft.AspNetCore.Components;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.UI.Interfaces;
using MediatR;

namespace Lorvomex.Detal.Common.UI.Pages.SubPages
{
    public partial class CashState
    {
        
        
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
        /// The amount stays as raw entered text, starting at "0", so partial input such as a
        /// trailing separator can be held without being rejected.
        /// </summary>
        private string AmountValueString { get; set; } = "0";
        /// <summary>
        /// Submit stays disabled while the parsed amount is zero or negative, which includes any
        /// text that fails to parse.
        /// </summary>
        private bool SubmitDisabled => AmountValue <= decimal.Zero;
        private decimal AmountValue 
        {
            get 
            {
                // Trailing commas are trimmed before parsing, so "12," is read as 12 instead of
                // failing. Any text that still fails to parse counts as zero rather than throwing.
                if (!decimal.TryParse(AmountValueString.TrimEnd(','), out decimal result))
                    return decimal.Zero;               
                
                return result; 
            }
        }

        public bool isLoading { get; set; } = false;


        /// <summary>
        /// The sleep runs synchronously, and the finally block clears isLoading before the method
        /// returns, so even the first render sees isLoading as false.
        /// </summary>
        protected override void OnInitialized()
        {
            try
            {
                isLoading = true;
                Thread.Sleep(100);
            }
            catch (Exception)
            {

                return;
            }
            finally
            {
                isLoading = false;
            }
    
        }



        public void buttonExit_ClickedAsync()
        {
            
        }

        public void buttonOption_Clicked()
        {
           
        }



        public void buttonSubmit_Clicked()
        {
            
        }

        public void Submit()
        {
           
        }

    }
}
