/*
 * Code-behind for a lock screen that lets a user unblock the session, either by typing a password
 * or by scanning a card with the barcode scanner. On first render it fills in the company name and
 * the current user's login, and subscribes to the scanner's barcode event. Both ways to sign in
 * send a MediatR validation command and share one handler: on success it navigates to the Sell
 * page, and on failure it shows the result's message. Dispose removes the scanner subscription.
 */
using zaltelin.Scale;
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using MudBlazor;
using Lorvomex.Detal.Client.Auth.Services;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Common.UI.Models;
using Lorvomex.Detal.Common.UI.Services;
using Lorvomex.Detal.Server.Application.Features.Auth.Commands;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Common.UI.Pages
{
    public partial class BlockedScreen : IDisposable
    {
        #region Private members

        [Inject]
        private IReceiptQueueService ReceiptQueue { get; set; } = null!;

        [Inject]
        private IOSKService OSKService { get; set; } = null!;

        [Inject]
        private INavigationService NavigationService { get; set; } = null!;

        [Inject]
        private IWaiterService WaiterService { get; set; } = null!;

        [Inject]
        private IDialogMessageService DialogMessageService { get; set; } = null!;

        [Inject]
        private IMediator Mediator { get; set; } = null!;

        [Inject]
        private IBarcodeScannerService BarcodeScanner { get; set; } = null!;

        [Inject]
        private IWebApplicationStyleSupplier StyleSupplier { get; set; } = null!;

        #endregion Private members

        #region Public members

        [CascadingParameter]
        public MudDialogInstance MudDialog { get; set; } = null!;

        [Inject]
        public ICurrentCompanyService CurrentCompanyService { get; set; } = null!;

        [Inject]
        public IUserPermissionManager UserPermissionManager { get; set; } = null!;

        public string Company { get; set; } = null!;

        public string? Login { get; set; }

        public string? Password { get; set; }

        #endregion Public members

        /// <summary>
        /// Company and Login are set here, after the first render, so the StateHasChanged call
        /// below is what makes them appear on screen.
        /// </summary>
        protected override Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                Company = CurrentCompanyService.CompanyName;
                Login = UserPermissionManager.GetCurrentUser()?.UserName;
                // The handler is attached only once, on the first render, and it is detached in
                // Dispose; without that, later scans would still call this component after it is
                // gone.
                BarcodeScanner.NewBarcodeScanned += CardScannedAsync;
                StateHasChanged();
            }

            return base.OnAfterRenderAsync(firstRender);
        }

        #region Actions performed on login and scanner events

        private async Task LoginAsync()
        {
            // Login may be null if no current user was found, and a null Password is sent as an
            // empty string.
            await PerformUnblockAsync(
                () => Mediator.Send(new ValidateUserByPasswordCommand(Login, Password ?? String.Empty))
            );
        }

        private async Task CardScannedAsync(string code)
        {
            await PerformUnblockAsync(
                () => Mediator.Send(new ValidateUserByCardNumberCommand(code, Login))
            );
        }

        /// <summary>
        /// Both sign-in paths end here, so success and failure are handled the same way whichever
        /// one the user chose.
        /// </summary>
        private async Task PerformUnblockAsync(Func<Task<IResult>> loginAction)
        {
            IResult result = await loginAction();

            if (result.IsSuccess)
            {
                NavigationService.Navigate(ApplicationPage.Sell);
            }
            else
            {
                await DialogMessageService.Message(result.Message);
            }
        }

        #endregion

        #region Disposing

        private bool disposedValue;

        /// <summary>
        /// disposedValue makes repeated Dispose calls harmless, so the handler is removed only
        /// once.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    BarcodeScanner.NewBarcodeScanned -= CardScannedAsync;
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        #endregion Disposing
    }
}
