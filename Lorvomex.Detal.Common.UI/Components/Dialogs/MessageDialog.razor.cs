/*
 * Renders a single-button message dialog inside a MudBlazor dialog instance. Each time parameters
 * are set, the dialog type picks the message color and icon, and an empty header or button text is
 * replaced with a default. Close then dismisses the cascaded dialog instance.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.UI.Interfaces;


namespace Lorvomex.Detal.Common.UI.Components.Dialogs
{
	public partial class MessageDialog : ComponentBase
    {
        #region Fields

        //OSK
        [Inject] private IReceiptQueueService ReceiptQueue { get; set; }
        [Inject] private IOSKService OSKService { get; set; }

		//Navigation
		[Inject] private INavigationService NavigationService {  get; set; }

		//Waiter
		[Inject] private IWaiterService WaiterService {  get; set; }

        //Alerts
        [Inject] private IDialogMessageService DialogMessageService { get; set; }


        //Http communiation
        [Inject] private MediatR.IMediator Mediator { get; set; }

		//Barcode
		[Inject] private IBarcodeScannerService BarcodeScanner { get; set; }

		//AppStyle
		[Inject] private IWebApplicationStyleSupplier StyleSupplier { get; set; }

        #endregion

        [CascadingParameter]
        public MudDialogInstance MudDialog { get; set; }

        [Parameter]
        public MessageDialogType Type { get; set; }

        [Parameter]
        public string HeaderText { get; set; }

        [Parameter] 
        public string QuestionText { get; set; }

        [Parameter] 
        public string AdditionalText { get; set; }

        [Parameter]
        public string OkText { get; set; }

        [Parameter]
        public bool IsWide { get; set; }

        private Color ButtonColor; 
        private Color messageTextColor;
        private string messageIcon;

        protected override void OnParametersSet()
        {
            // Only Information and Warning are mapped; any other type leaves the color and icon at
            // their previous values, which are the field defaults on first render.
            switch (Type)
            {
                case MessageDialogType.Information:
                    messageTextColor = Color.Secondary;
                    messageIcon = UI.Icons.CustomIcons.Info;
                    break;
                case MessageDialogType.Warning:
                    messageTextColor = Color.Error;
                    messageIcon = UI.Icons.CustomIcons.ExclamationMark;
                    break;
            }
            
            ButtonColor = Color.Primary;

            // Defaults are written back into the parameter properties, so they stay until the
            // parent supplies parameters again; an empty string from the parent also gets the
            // default.
            if (string.IsNullOrEmpty(HeaderText))
            {
                HeaderText = Type == MessageDialogType.Warning ? "Ostrzeżenie" : "Komunikat";
            }

            if (string.IsNullOrEmpty(OkText))
            {
                OkText = "OK";
            }

            base.OnParametersSet();
        }

        /// <summary>
        /// The cascaded MudDialog is supplied only when the MudBlazor dialog service hosts this
        /// component; otherwise it is null here.
        /// </summary>
        private void Close()
        {
            MudDialog.Close();
        }
    }
}
