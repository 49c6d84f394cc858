/*
 * Code-behind for a MudBlazor dialog that adds or edits a contractor held in Model. Validate fills
 * per-field error strings, and ValidateNipOrPesel checks the Nip input. RetrieveFromGUS sends
 * RetrieveContractorsFromGUSQuery through Mediator and may replace Model with the mapped result; a
 * cancel button appears after five seconds. Save validates, sends an add or update command and
 * closes the dialog with Model on success. ActionsDisabled and isLoading are raised during async
 * work and always reset in finally blocks.
 */
using AutoMapper;
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using MudBlazor;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Common.UI.ViewModels;
using Lorvomex.Detal.Server.Application.Features.Contractors.Commands;
using Lorvomex.Detal.Server.Application.Features.Contractors.Queries;
using Lorvomex.Detal.Server.Application.Features.Contractors.Responses;
using Lorvomex.Detal.Server.Shared.Wrappers;
using Lorvomex.Detal.Server.Shared.Utilty;
using static Lorvomex.Detal.Server.Shared.WellKnown.LorvomexEnums;
using Lorvomex.Detal.Server.Application.Features;

namespace Lorvomex.Detal.Common.UI.Components.Dialogs
{
    public partial class AddEditContractor
    {

        /// <summary>
        /// Created anew on each RetrieveFromGUS call and disposed in its finally block;
        /// CancelRequest cancels whichever one is current.
        /// </summary>
        private CancellationTokenSource cts;
        /// <summary>
        /// Becomes true only when a lookup is still running five seconds after it starts and was
        /// not cancelled.
        /// </summary>
        bool _showCancelButton = false;
        /// <summary>
        /// Reset by RetrieveFromGUS, set by CancelRequest, and checked before the query is sent.
        /// </summary>
        bool _isCancelled = false;


        [CascadingParameter]
        public MudDialogInstance MudDialog { get; set; }

        [Inject]
        protected IMapper Mapper { get; set; }

        [Inject]
        protected ILogger<AddEditContractor> Logger { get; set; }

        [Parameter]
        public ContractorViewModel Model { get; set; }

        [Parameter]
        public bool IsFormCardIndex { get; set; }


        public string? CodeError { get; set; }
        public string? NameError { get; set; }
        public string? FirstNameError { get; set; }
        public string? SurnameError { get; set; }
        public string? CityError { get; set; }
        public string? PostCodeError { get; set; }
        public string? NipError { get; set; }

        public string? Nip { get; set; }

        bool isLoading;

        public bool ActionsDisabled { get; set; }



        /// <summary>
        /// Each check sets its error to a message or to null, so the bound fields show only current
        /// errors; returns true only when all six are null.
        /// </summary>
        public bool Validate()
        {
            // Cleared up front because the checks that would set them are skipped for COMPANY, and
            // stale messages would otherwise keep the result false.
            FirstNameError = null;
            SurnameError = null;

            if (string.IsNullOrEmpty(Model.Code))
            {
                CodeError = "Kod nie może być pusty";
            }
            else if (!string.IsNullOrEmpty(Model.Code) && Model.Code?.Length > 40)
            {
                CodeError = "Kod nie może być większy niż 40 znaków";
            }
            else
                CodeError = null;

            if (string.IsNullOrEmpty(Model.Name))
            {
                NameError = "Nazwa nie może być pusta";
            }
            else
                NameError = null;

            // Only non-company contractors need a first name and surname.
            if (Model.ContractorKindType != ContractorKindType.COMPANY)
            {
                if (string.IsNullOrEmpty(Model.FirstName))
                {
                    FirstNameError = "Imię nie może być puste";
                }
                else
                    FirstNameError = null;

                if (string.IsNullOrEmpty(Model.Surname))
                {
                    SurnameError = "Nazwisko nie może być puste";
                }
                else
                    SurnameError = null;
            }

            if (string.IsNullOrEmpty(Model.City))
            {
                CityError = "Miejscowość nie może być pusta";
            }
            else
                CityError = null;

            if (string.IsNullOrEmpty(Model.PostCode))
            {
                PostCodeError = "Kod pocztowy nie może być pusty";
            }
            else
                PostCodeError = null;

            // NipError is not part of this result; Nip is checked separately by
            // ValidateNipOrPesel.
            return CodeError == null && NameError == null && CityError == null && PostCodeError == null && FirstNameError == null && SurnameError == null;

        }

        /// <summary>
        /// ArgumentNullException derives from ArgumentException, so it must be caught first; in
        /// both cases the exception message becomes the shown error.
        /// </summary>
        public bool ValidateNipOrPesel()
        {
            try
            {
                // The length picks the validator: up to 10 characters (or null) is checked as NIP,
                // and for example 11 characters as PESEL.
                if (Nip == null || Nip.Length <= 10)
                {
                    if (!NIP.IsValid(Nip))
                    {
                        NipError = "Podany NIP jest nieprawidłowy";
                    }
                    else
                        NipError = null;
                }
                else
                {
                    if (!PESEL.IsValid(Nip))
                    {
                        NipError = "Podany numer PESEL jest nieprawidłowy";
                    }
                    else
                        NipError = null;
                }
            }
            catch (ArgumentNullException ane)
            {
                NipError = ane.Message;
            }
            catch (ArgumentException ae)
            {
                NipError = ae.Message;
            }
            return NipError == null;
        }

        /// <summary>
        /// Back closes without a result, while Submit returns Model as the Ok data and is reached
        /// only after a successful Save.
        /// </summary>
        void Back() => MudDialog.Cancel();

        void Submit() => MudDialog.Close(DialogResult.Ok(Model));

        public async Task RetrieveFromGUS()
        {
            try
            {
                // Mapping the lookup result replaces Model entirely, so the kind the user chose is
                // saved here and restored below.
                var oldType = Model.ContractorKindType;
                this.cts = new CancellationTokenSource();
                ActionsDisabled = true;
                _showCancelButton = false;
                _isCancelled = false;

                if (!ValidateNipOrPesel())
                    return;

                isLoading = true;

                // Fire-and-forget timer. The continuation runs off the renderer's context, so it
                // re-renders through InvokeAsync.
                _ = Task.Delay(5000).ContinueWith(async t =>
                {
                    if (!cts.Token.IsCancellationRequested)
                        _showCancelButton = true;
                    await InvokeAsync(StateHasChanged);
                });

                // Only an exactly 10-character value is looked up; an 11-character PESEL passes
                // validation but sends no query.
                if (Nip.Length == 10 && !_isCancelled)
                {
                    var result = await Mediator.Send(new RetrieveContractorsFromGUSQuery(Nip, cts.Token));

                    // Model is replaced only when exactly one contractor comes back; zero or
                    // several leave the user's input as it was.
                    if (result.IsSuccess && result.Data.Contractors.Count == 1)
                    {
                        Model = Mapper.Map<ContractorViewModel>(result.Data.Contractors[0]);

                    }
                }
                Model.ContractorKindType = oldType;

            }
            finally
            {
                // Also runs on the early return after failed validation, so the UI is re-enabled
                // and the token source disposed on every path.
                isLoading = false;
                ActionsDisabled = false;
                _showCancelButton = false;
                cts.Dispose();
                StateHasChanged();
            }
        }

        public async Task Save()
        {
            try
            {
                // Set before validation so the finally block re-enables actions even when
                // validation fails.
                ActionsDisabled = true;

                if (!Validate())
                    return;

                // In card-index mode the combined Nip field is copied using the same length split
                // as ValidateNipOrPesel: 10 characters or fewer goes to NIP, anything longer to
                // Pesel.
                if (IsFormCardIndex == true && !string.IsNullOrEmpty(Nip))
                {
                    if (Nip.Length <= 10)
                    {
                        Model.NIP = Nip;
                    }
                    else
                        Model.Pesel = Nip;
                }

                isLoading = true;

                // A non-positive Id means the contractor is new and gets an add command; otherwise
                // an update is sent.
                if (Model.Id <= 0)
                {
                    var command = Mapper.Map<AddContractorCommand>(Model);
                    var result = await Mediator.Send(command);

                    if (!result.IsSuccess)
                    {
                        // A duplicate code gets its own message; other failures show the joined
                        // result messages.
                        if (result.ErrorCode == ErrorCode.CONTRACTOR_CODE_DUPLICATE)
                        {
                            await DialogMessageService.Message("Wystąpił błąd podczas zapisywania kontrahenta", "Nowy kontrahent", "Istnieje już kontrahent o podanym kodzie");
                            return;
                        }
                        else
                        {
                            await DialogMessageService.Message("Wystąpił błąd podczas zapisywania kontrahenta", "Nowy kontrahent", string.Join(Environment.NewLine, result.Messages));
                            return;
                        }
                    }

                    // Keeps the new Id on Model so the dialog result carries it and a second Save
                    // would update instead of adding again.
                    Model.Id = result.Data.Id;

                }
                else
                {
                    var command = Mapper.Map<UpdateContractorCommand>(Model);
                    var result = await Mediator.Send(command);

                    if (!result.IsSuccess)
                    {
                        await DialogMessageService.Message("Wystąpił błąd podczas zapisywania kontrahenta", "Nowy kontrahent", string.Join(Environment.NewLine, result.Messages));
                        return;
                    }
                }

                // Reached only on success; every failure returns earlier and leaves the dialog
                // open.
                Submit();
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so the dialog stays open with actions
                // re-enabled.
                Logger.LogError(ex, "Wystąpił błąd podczas zapisu kontrahenta");
            }
            finally
            {
                ActionsDisabled = false;
                isLoading = false;
            }
        }

        void CancelRequest()
        {
            // Cancels the token passed to the lookup query; RetrieveFromGUS's finally block
            // finishes the cleanup once the awaited call ends.
            cts.Cancel();
            _showCancelButton = false;
            isLoading = false;
            _isCancelled = true;
            StateHasChanged();
        }

        #region Dependencies injection

        /// <summary>
        /// Services supplied by dependency injection; Mediator and DialogMessageService are the
        /// ones Save and RetrieveFromGUS call.
        /// </summary>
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
        IMediator Mediator { get; set; }

        [Inject]
        IBarcodeScannerService BarcodeScanner { get; set; }

        [Inject]
        IWebApplicationStyleSupplier StyleSupplier { get; set; }
        #endregion

    }
}
