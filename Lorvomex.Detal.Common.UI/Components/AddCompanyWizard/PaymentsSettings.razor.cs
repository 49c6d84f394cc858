/*
 * A wizard step where the user picks, separately for cash and for card, a payment registry, a
 * payment form, and the document type and series used for payments and for withdrawals. On
 * initialization it loads document types of six characters and all registries through the
 * mediator. Choosing a registry narrows the type lists to the characters its registry type maps
 * to, and choosing a type fetches that type's series. Each choice is written into the shared
 * WizardModel, and changing a parent choice clears the dependent ones, so the working order is
 * registry, then type, then series. Validate checks that the ten selections are set and publishes
 * per-field error messages that the render tree shows under each select.
 */
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.UI.Icons;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Server.Application.Features.Common.Queries;
using Lorvomex.Detal.Server.Application.Features.Common.Responses;
using Lorvomex.Detal.Server.Shared.WellKnown;
using Lorvomex.Detal.Server.Shared.Wrappers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Lorvomex.Detal.Common.UI.Components.AddCompanyWizard
{
    /// <summary>
    /// The UI is built in C# through BuildRenderTree rather than markup. Transient state, the error
    /// strings and data source lists, lives on this component, while the user's choices live in
    /// WizardModel, which the parent supplies and can read after Validate.
    /// </summary>
    public class PaymentsSettings : ComponentBase, ICompanyWizardStep
    {
        /// <summary>
        /// Every handler writes into this model and BuildRenderTree reads from it, so it must be
        /// set before the first render; a null model makes those property accesses throw.
        /// </summary>
        [Parameter]
        public CompanyWizardModel WizardModel { get; set; }

        [Inject]
        private ICurrentCompanyService CurrentCompanyService { get; set; }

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

        /// <summary>
        /// Types, registries and series are all loaded through Mediator.Send, and each result's
        /// IsSuccess is checked before its Data is read.
        /// </summary>
        [Inject]
        private IMediator Mediator { get; set; }

        [Inject]
        private IBarcodeScannerService BarcodeScanner { get; set; }

        [Inject]
        private IWebApplicationStyleSupplier StyleSupplier { get; set; }

        public int Columns => 2;



        /// <summary>
        /// One error string per cash select. A non-empty value turns on the select's Error flag and
        /// is shown as its ErrorText; null or empty shows nothing. Load failures set these, and
        /// Validate overwrites all of them.
        /// </summary>
        public string SelectedCashPaymentDocumentTypeError { get; set; }
        public string SelectedCashPaymentDocumentSerieError { get; set; }
        public string SelectedCashWithdrawalDocumentTypeError { get; set; }
        public string SelectedCashWithdrawalDocumentSerieError { get; set; }
        public string SelectedCashPaymentRegistryError { get; set; }

        /// <summary>
        /// Same role as the cash error fields above, for the card column's selects.
        /// </summary>
        public string SelectedCardPaymentDocumentTypeError { get; set; }
        public string SelectedCardPaymentDocumentSerieError { get; set; }
        public string SelectedCardWithdrawalDocumentTypeError { get; set; }
        public string SelectedCardWithdrawalDocumentSerieError { get; set; }
        public string SelectedCardPaymentRegistryError { get; set; }

        /// <summary>
        /// Registries shared by the cash and card registry selects. It starts as an empty list, so
        /// rendering works before the load finishes or when it fails.
        /// </summary>
        public IReadOnlyList<RetrieveAllPaymentRegistriesQueryReponse.PaymentRegistry> PaymentRegistryDataSource { get; set; }

        /// <summary>
        /// Unfiltered payment-side types gathered from the Payment, PaymentAdvance and DownPayment
        /// queries. The per-column payment lists are filtered from it when a registry is chosen.
        /// </summary>
        public List<RetrieveDocumentTypesByCharacterQueryResponse.DocumentType> PaymentDocumentTypeDataSource { get; set; }

        /// <summary>
        /// Unfiltered withdrawal-side types from the Withdrawal, Reversal and SettlementReversal
        /// queries, filtered the same way per column.
        /// </summary>
        public List<RetrieveDocumentTypesByCharacterQueryResponse.DocumentType> WithdrawalDocumentTypeDataSource { get; set; }

        /// <summary>
        /// Payment types offered in the cash column. It stays null until a cash registry is picked,
        /// then holds the subset of PaymentDocumentTypeDataSource whose Character matches that
        /// registry type.
        /// </summary>
        public List<RetrieveDocumentTypesByCharacterQueryResponse.DocumentType> PaymentCashDocumentTypeDataSource { get; set; }

        public List<RetrieveDocumentTypesByCharacterQueryResponse.DocumentType> WithdrawalCashDocumentTypeDataSource { get; set; }

        /// <summary>
        /// Series for the chosen cash payment type. It is replaced on each successful fetch and
        /// emptied when the type is cleared; a failed fetch leaves the previous list in place.
        /// </summary>
        public IReadOnlyList<RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie> PaymentCashDocumentSerieDataSource { get; set; }

        public IReadOnlyList<RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie> WithdrawalCashDocumentSerieDataSource { get; set; }

        /// <summary>
        /// Card-column counterparts of the cash type lists, filled by OnCardPaymentRegistryChanged.
        /// </summary>
        public List<RetrieveDocumentTypesByCharacterQueryResponse.DocumentType> PaymentCardDocumentTypeDataSource { get; set; }

        public List<RetrieveDocumentTypesByCharacterQueryResponse.DocumentType> WithdrawalCardDocumentTypeDataSource { get; set; }

        /// <summary>
        /// Card-column series lists, filled by the card type handlers in the same way as the cash
        /// ones.
        /// </summary>
        public IReadOnlyList<RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie> PaymentCardDocumentSerieDataSource { get; set; }

        public IReadOnlyList<RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie> WithdrawalCardDocumentSerieDataSource { get; set; }

        /// <summary>
        /// Runs when the component initializes. The six type queries are awaited one after another,
        /// and the registry query runs after them.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // Running flag: once any query fails it stays false, yet the remaining queries are
            // still sent, so the successful ones still fill their lists. For example, if only
            // Reversal fails, the withdrawal list holds the Withdrawal and SettlementReversal
            // types, but all four type errors are still set.
            bool success = true;

            // The two aggregate lists start empty so AddRange can append each character's results
            // in turn. The per-column lists stay null here.
            PaymentDocumentTypeDataSource = new List<RetrieveDocumentTypesByCharacterQueryResponse.DocumentType>();
            WithdrawalDocumentTypeDataSource = new List<RetrieveDocumentTypesByCharacterQueryResponse.DocumentType>();
            PaymentRegistryDataSource = new List<RetrieveAllPaymentRegistriesQueryReponse.PaymentRegistry>();

            //Pobranie typów wpłaty

            var paymentTypesResult = await Mediator.Send(new RetrieveDocumentTypesByCharacterQuery(LorvomexEnums.DocumentCharacter.Payment));
            success = success && paymentTypesResult.IsSuccess;
            if (paymentTypesResult.IsSuccess)
            {
                PaymentDocumentTypeDataSource.AddRange(paymentTypesResult.Data.DocumentTypes);
            }

            var paymentAdvanceTypesResult = await Mediator.Send(new RetrieveDocumentTypesByCharacterQuery(LorvomexEnums.DocumentCharacter.PaymentAdvance));
            success = success && paymentAdvanceTypesResult.IsSuccess;
            if (paymentAdvanceTypesResult.IsSuccess)
            {
                PaymentDocumentTypeDataSource.AddRange(paymentAdvanceTypesResult.Data.DocumentTypes);
            }

            var downPaymentDocumentTypesResult = await Mediator.Send(new RetrieveDocumentTypesByCharacterQuery(LorvomexEnums.DocumentCharacter.DownPayment));
            success = success && downPaymentDocumentTypesResult.IsSuccess;
            if (downPaymentDocumentTypesResult.IsSuccess)
            {
                PaymentDocumentTypeDataSource.AddRange(downPaymentDocumentTypesResult.Data.DocumentTypes);
            }



            //Pobranie typów wypłaty
            var withdrawalTypesResult = await Mediator.Send(new RetrieveDocumentTypesByCharacterQuery(LorvomexEnums.DocumentCharacter.Withdrawal));
            success = success && withdrawalTypesResult.IsSuccess;
            if (withdrawalTypesResult.IsSuccess)
            {
                WithdrawalDocumentTypeDataSource.AddRange(withdrawalTypesResult.Data.DocumentTypes);
            }


            var reversalTypesResult = await Mediator.Send(new RetrieveDocumentTypesByCharacterQuery(LorvomexEnums.DocumentCharacter.Reversal));
            success = success && reversalTypesResult.IsSuccess;
            if (reversalTypesResult.IsSuccess)
            {
                WithdrawalDocumentTypeDataSource.AddRange(reversalTypesResult.Data.DocumentTypes);
            }


            var settlementReversalTypesResult = await Mediator.Send(new RetrieveDocumentTypesByCharacterQuery(LorvomexEnums.DocumentCharacter.SettlementReversal));
            success = success && settlementReversalTypesResult.IsSuccess;
            if (settlementReversalTypesResult.IsSuccess)
            {
                WithdrawalDocumentTypeDataSource.AddRange(settlementReversalTypesResult.Data.DocumentTypes);
            }



            // One flag covers all six queries, so a single failure marks the payment and
            // withdrawal type selects in both columns. The series errors are left untouched.
            if (!success)
            {
                SelectedCashPaymentDocumentTypeError = "Nie udało się pobrać typów dokumentów";
                SelectedCardPaymentDocumentTypeError = "Nie udało się pobrać typów dokumentów";
                SelectedCashWithdrawalDocumentTypeError = "Nie udało się pobrać typów dokumentów";
                SelectedCardWithdrawalDocumentTypeError = "Nie udało się pobrać typów dokumentów";
            }




            // Registries load independently of the type queries. On failure,
            // PaymentRegistryDataSource keeps the empty list assigned above and both registry
            // selects show the error.
            IResult<RetrieveAllPaymentRegistriesQueryReponse> paymentRegistriesResult = await Mediator.Send(new RetrieveAllPaymentRegistriesQuery());
            if (paymentRegistriesResult.IsSuccess)
            {
                PaymentRegistryDataSource = paymentRegistriesResult.Data.PaymentRegistries;


            }
            else
            {
                SelectedCashPaymentRegistryError = "Nie udało się pobrać rejestrów";
                SelectedCardPaymentRegistryError = "Nie udało się pobrać rejestrów";
            }



            // Requests a rerender so the loaded lists and any load errors appear.
            StateHasChanged();
        }

        /// <summary>
        /// Returns true only when none of the ten selections is null; the payment form ids are not
        /// checked. Each error field is reassigned, to a message when its selection is null and to
        /// null otherwise, so an earlier error, including a load failure, disappears once its field
        /// is filled.
        /// </summary>
        public async Task<bool> Validate()
        {
            try
            {
                SelectedCashPaymentDocumentTypeError = WizardModel.SelectedCashPaymentDocumentType == null ? "Pole nie może być puste" : null;
                SelectedCashPaymentDocumentSerieError = WizardModel.SelectedCashPaymentDocumentSerie == null ? "Pole nie może być puste" : null;
                SelectedCashWithdrawalDocumentTypeError = WizardModel.SelectedCashWithdrawalDocumentType == null ? "Pole nie może być puste" : null;
                SelectedCashWithdrawalDocumentSerieError = WizardModel.SelectedCashWithdrawalDocumentSerie == null ? "Pole nie może być puste" : null;
                SelectedCashPaymentRegistryError = WizardModel.SelectedCashPaymentRegistry == null ? "Pole nie może być puste" : null;

                SelectedCardPaymentDocumentTypeError = WizardModel.SelectedCardPaymentDocumentType == null ? "Pole nie może być puste" : null;
                SelectedCardPaymentDocumentSerieError = WizardModel.SelectedCardPaymentDocumentSerie == null ? "Pole nie może być puste" : null;
                SelectedCardWithdrawalDocumentTypeError = WizardModel.SelectedCardWithdrawalDocumentType == null ? "Pole nie może być puste" : null;
                SelectedCardWithdrawalDocumentSerieError = WizardModel.SelectedCardWithdrawalDocumentSerie == null ? "Pole nie może być puste" : null;
                SelectedCardPaymentRegistryError = WizardModel.SelectedCardPaymentRegistry == null ? "Pole nie może być puste" : null;

                // Tests the error strings just written rather than the model, so the result
                // matches exactly what the selects will show.
                if (!string.IsNullOrEmpty(SelectedCashPaymentDocumentTypeError) ||
                        !string.IsNullOrEmpty(SelectedCashPaymentDocumentSerieError) ||
                        !string.IsNullOrEmpty(SelectedCashWithdrawalDocumentTypeError) ||
                        !string.IsNullOrEmpty(SelectedCashWithdrawalDocumentSerieError) ||
                        !string.IsNullOrEmpty(SelectedCashPaymentRegistryError) ||

                        !string.IsNullOrEmpty(SelectedCardPaymentDocumentTypeError) ||
                        !string.IsNullOrEmpty(SelectedCardPaymentDocumentSerieError) ||
                        !string.IsNullOrEmpty(SelectedCardWithdrawalDocumentTypeError) ||
                        !string.IsNullOrEmpty(SelectedCardWithdrawalDocumentSerieError) ||
                        !string.IsNullOrEmpty(SelectedCardPaymentRegistryError))
                {
                    return false;
                }

                // On the success path the method yields once before returning true.
                await Task.Delay(1);

                return true;
            }
            finally
            {
                // The finally block runs on both the false and the true return, so the new error
                // messages render however validation ends.
                StateHasChanged();
            }

        }

        /// <summary>
        /// Handles a new cash registry, including a change to null. Dependent selections reset only
        /// when the registry type changes. Switching between two Cash registries keeps the chosen
        /// types and series, while switching from a Cash registry to a BankAccount one clears all
        /// four, because the old types belong to a different character.
        /// </summary>
        private void OnCashPaymentRegistryChanged(RetrieveAllPaymentRegistriesQueryReponse.PaymentRegistry newPaymentRegistry)
        {
            // The null-conditional operator lets either side be null. Null to a registry, or a
            // registry to null, counts as a type change, while null to null does not.
            if (WizardModel.SelectedCashPaymentRegistry?.Type != newPaymentRegistry?.Type)
            {
                WizardModel.SelectedCashPaymentDocumentType = null;
                WizardModel.SelectedCashPaymentDocumentSerie = null;
                WizardModel.SelectedCashWithdrawalDocumentType = null;
                WizardModel.SelectedCashWithdrawalDocumentSerie = null;
            }

            // The new registry is stored only after the comparison, which needs the previous one.
            WizardModel.SelectedCashPaymentRegistry = newPaymentRegistry;

            // With no registry, the column's type lists are emptied, so both type selects show no
            // options.
            if (newPaymentRegistry == null)
            {
                PaymentCashDocumentTypeDataSource = new List<RetrieveDocumentTypesByCharacterQueryResponse.DocumentType>();
                WithdrawalCashDocumentTypeDataSource = new List<RetrieveDocumentTypesByCharacterQueryResponse.DocumentType>();
            }
            else
            {
                // Both characters are derived from the registry type; a type the mapping does not
                // list throws NotSupportedException here.
                var paymentCharacter = GetRelatedPaymentDocumentCharacterToPaymentRegistryType(newPaymentRegistry.Type);
                var withdrawalCharacter = GetRelatedWithdrawalDocumentCharacterToPaymentRegistryType(newPaymentRegistry.Type);

                // Filtering the lists loaded at init needs no server call. For example, a
                // PaymentCard registry keeps PaymentAdvance types for payments and Reversal types
                // for withdrawals.
                PaymentCashDocumentTypeDataSource = PaymentDocumentTypeDataSource
                                                        .Where(x => x.Character == paymentCharacter)
                                                        .ToList();

                WithdrawalCashDocumentTypeDataSource = WithdrawalDocumentTypeDataSource
                                                        .Where(x => x.Character == withdrawalCharacter)
                                                        .ToList();
            }
        }

        /// <summary>
        /// Card-column counterpart of OnCashPaymentRegistryChanged, with the same reset rule and
        /// filtering applied to the card selections and lists. Both columns use the same registry
        /// list and the same mapping, so either column accepts a registry of any mapped type.
        /// </summary>
        private void OnCardPaymentRegistryChanged(RetrieveAllPaymentRegistriesQueryReponse.PaymentRegistry newPaymentRegistry)
        {
            if (WizardModel.SelectedCardPaymentRegistry?.Type != newPaymentRegistry?.Type)
            {
                WizardModel.SelectedCardPaymentDocumentType = null;
                WizardModel.SelectedCardPaymentDocumentSerie = null;
                WizardModel.SelectedCardWithdrawalDocumentType = null;
                WizardModel.SelectedCardWithdrawalDocumentSerie = null;
            }

            WizardModel.SelectedCardPaymentRegistry = newPaymentRegistry;

            if (newPaymentRegistry == null)
            {
                PaymentCardDocumentTypeDataSource = new List<RetrieveDocumentTypesByCharacterQueryResponse.DocumentType>();
                WithdrawalCardDocumentTypeDataSource = new List<RetrieveDocumentTypesByCharacterQueryResponse.DocumentType>();
            }
            else
            {
                var paymentCharacter = GetRelatedPaymentDocumentCharacterToPaymentRegistryType(newPaymentRegistry.Type);
                var withdrawalCharacter = GetRelatedWithdrawalDocumentCharacterToPaymentRegistryType(newPaymentRegistry.Type);

                PaymentCardDocumentTypeDataSource = PaymentDocumentTypeDataSource
                                                        .Where(x => x.Character == paymentCharacter)
                                                        .ToList();

                WithdrawalCardDocumentTypeDataSource = WithdrawalDocumentTypeDataSource
                                                        .Where(x => x.Character == withdrawalCharacter)
                                                        .ToList();
            }
        }


        /// <summary>
        /// Clears the series when the new type differs from the current one (compared with !=),
        /// stores the type, then rebuilds the series list for it.
        /// </summary>
        private async Task OnCashPaymentDocumentTypeChanged(RetrieveDocumentTypesByCharacterQueryResponse.DocumentType newDocumentType)
        {
            if (WizardModel.SelectedCashPaymentDocumentType != newDocumentType)
            {
                WizardModel.SelectedCashPaymentDocumentSerie = null;
            }

            WizardModel.SelectedCashPaymentDocumentType = newDocumentType;

            // A cleared type gets an empty series list without a server call.
            if (newDocumentType == null)
            {
                PaymentCashDocumentSerieDataSource = new List<RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie>();
            }
            else
            {
                // Series are fetched by the type's Id every time a non-null type is chosen;
                // nothing is cached between choices.
                var result = await Mediator.Send(new RetrieveDocumentSeriesByDocumentTypeQuery(newDocumentType.Id));
                if (result.IsSuccess)
                {
                    PaymentCashDocumentSerieDataSource = result.Data.DocumentSeries;
                }
                else
                {
                    // On failure only the series error is set. The earlier list stays until the
                    // next type change replaces or clears it, and Validate later overwrites this
                    // message.
                    SelectedCashPaymentDocumentSerieError = "Nie udało się pobrać serii wybranego typu dokumentu";
                }
            }

            // Requests a rerender after the fetch so the new series list or the error appears.
            StateHasChanged();
        }

        /// <summary>
        /// Same steps as OnCashPaymentDocumentTypeChanged, applied to the card payment type, its
        /// series, its list and its error.
        /// </summary>
        private async Task OnCardPaymentDocumentTypeChanged(RetrieveDocumentTypesByCharacterQueryResponse.DocumentType newDocumentType)
        {
            if (WizardModel.SelectedCardPaymentDocumentType != newDocumentType)
            {
                WizardModel.SelectedCardPaymentDocumentSerie = null;
            }

            WizardModel.SelectedCardPaymentDocumentType = newDocumentType;

            if (newDocumentType == null)
            {
                PaymentCardDocumentSerieDataSource = new List<RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie>();
            }
            else
            {
                var result = await Mediator.Send(new RetrieveDocumentSeriesByDocumentTypeQuery(newDocumentType.Id));
                if (result.IsSuccess)
                {
                    PaymentCardDocumentSerieDataSource = result.Data.DocumentSeries;
                }
                else
                {
                    SelectedCardPaymentDocumentSerieError = "Nie udało się pobrać serii wybranego typu dokumentu";
                }
            }

            StateHasChanged();
        }

        /// <summary>
        /// Same steps as OnCashPaymentDocumentTypeChanged, applied to the cash withdrawal type, its
        /// series, its list and its error.
        /// </summary>
        private async Task OnCashWithdrawalDocumentTypeChanged(RetrieveDocumentTypesByCharacterQueryResponse.DocumentType newDocumentType)
        {
            if (WizardModel.SelectedCashWithdrawalDocumentType != newDocumentType)
            {
                WizardModel.SelectedCashWithdrawalDocumentSerie = null;
            }

            WizardModel.SelectedCashWithdrawalDocumentType = newDocumentType;

            if (newDocumentType == null)
            {
                WithdrawalCashDocumentSerieDataSource = new List<RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie>();
            }
            else
            {
                var result = await Mediator.Send(new RetrieveDocumentSeriesByDocumentTypeQuery(newDocumentType.Id));
                if (result.IsSuccess)
                {
                    WithdrawalCashDocumentSerieDataSource = result.Data.DocumentSeries;
                }
                else
                {
                    SelectedCashWithdrawalDocumentSerieError = "Nie udało się pobrać serii wybranego typu dokumentu";
                }
            }

            StateHasChanged();
        }

        /// <summary>
        /// Same steps as OnCashPaymentDocumentTypeChanged, applied to the card withdrawal type, its
        /// series, its list and its error.
        /// </summary>
        private async Task OnCardWithdrawalDocumentTypeChanged(RetrieveDocumentTypesByCharacterQueryResponse.DocumentType newDocumentType)
        {
            if (WizardModel.SelectedCardWithdrawalDocumentType != newDocumentType)
            {
                WizardModel.SelectedCardWithdrawalDocumentSerie = null;
            }

            WizardModel.SelectedCardWithdrawalDocumentType = newDocumentType;

            if (newDocumentType == null)
            {
                WithdrawalCardDocumentSerieDataSource = new List<RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie>();
            }
            else
            {
                var result = await Mediator.Send(new RetrieveDocumentSeriesByDocumentTypeQuery(newDocumentType.Id));
                if (result.IsSuccess)
                {
                    WithdrawalCardDocumentSerieDataSource = result.Data.DocumentSeries;
                }
                else
                {
                    SelectedCardWithdrawalDocumentSerieError = "Nie udało się pobrać serii wybranego typu dokumentu";
                }
            }

            StateHasChanged();
        }


        /// <summary>
        /// Maps a registry type to the character its payment types must have: Cash to Payment,
        /// PaymentCard to PaymentAdvance, and BankAccount to DownPayment. These are the three
        /// payment characters loaded at init, so each filtered subset comes from what was fetched;
        /// any other value throws.
        /// </summary>
        private LorvomexEnums.DocumentCharacter GetRelatedPaymentDocumentCharacterToPaymentRegistryType(LorvomexEnums.PaymentRegistryType paymentRegistryType)
        {
            return paymentRegistryType switch
            {
                LorvomexEnums.PaymentRegistryType.Cash => LorvomexEnums.DocumentCharacter.Payment,
                LorvomexEnums.PaymentRegistryType.PaymentCard => LorvomexEnums.DocumentCharacter.PaymentAdvance,
                LorvomexEnums.PaymentRegistryType.BankAccount => LorvomexEnums.DocumentCharacter.DownPayment,
                _ => throw new NotSupportedException()
            };
        }

        /// <summary>
        /// Withdrawal-side mapping: Cash to Withdrawal, PaymentCard to Reversal, and BankAccount to
        /// SettlementReversal, matching the three withdrawal characters loaded at init; any other
        /// value throws.
        /// </summary>
        private LorvomexEnums.DocumentCharacter GetRelatedWithdrawalDocumentCharacterToPaymentRegistryType(LorvomexEnums.PaymentRegistryType paymentRegistryType)
        {
            return paymentRegistryType switch
            {
                LorvomexEnums.PaymentRegistryType.Cash => LorvomexEnums.DocumentCharacter.Withdrawal,
                LorvomexEnums.PaymentRegistryType.PaymentCard => LorvomexEnums.DocumentCharacter.Reversal,
                LorvomexEnums.PaymentRegistryType.BankAccount => LorvomexEnums.DocumentCharacter.SettlementReversal,
                _ => throw new NotSupportedException()
            };
        }

        /// <summary>
        /// Builds a heading and a MudGrid holding two md-6 items, the cash column and the card
        /// column. Each column stacks registry, payment form, payment type, payment series,
        /// withdrawal type and withdrawal series, reading values from WizardModel and routing
        /// changes to the handlers above.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<h3>Ustawienia stanowiska - płatności</h3>\r\n");
            builder.OpenComponent<MudGrid>(1);
            // Child content is passed as RenderFragment lambdas, which run when MudGrid and
            // MudItem render their content, so they read WizardModel and the lists at that moment.
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(gridBuilder =>
            {
                gridBuilder.OpenComponent<MudItem>(3);
                gridBuilder.AddComponentParameter(4, "md", 6);
                gridBuilder.AddAttribute(5, "ChildContent", (RenderFragment)(cashBuilder =>
                {
                    // Each call gets its own sequence number, 6 to 11 here, and RenderSelect opens
                    // a region with it, so the numbers inside restart at 0 without clashing.
                    RenderSelect(cashBuilder, 6, "Gotówka: Rejestr pieniężny",
                        WizardModel.SelectedCashPaymentRegistry,
                        EventCallback.Factory.Create<RetrieveAllPaymentRegistriesQueryReponse.PaymentRegistry>(this, OnCashPaymentRegistryChanged),
                        SelectedCashPaymentRegistryError,
                        PaymentRegistryDataSource);

                    // The payment form picker gets the registry Id, which is null while no
                    // registry is picked, and stores its value straight into CashPaymentFormId.
                    RenderPaymentFormSelect(cashBuilder, 7,
                        WizardModel.SelectedCashPaymentRegistry?.Id,
                        WizardModel.CashPaymentFormId,
                        EventCallback.Factory.Create<int?>(this, value => WizardModel.CashPaymentFormId = value));

                    RenderSelect(cashBuilder, 8, "Gotówka: Typ dokumentu wpłaty",
                        WizardModel.SelectedCashPaymentDocumentType,
                        EventCallback.Factory.Create<RetrieveDocumentTypesByCharacterQueryResponse.DocumentType>(this, OnCashPaymentDocumentTypeChanged),
                        SelectedCashPaymentDocumentTypeError,
                        PaymentCashDocumentTypeDataSource);

                    // Series choices have no dependents, so a lambda stores them directly instead
                    // of a handler.
                    RenderSelect(cashBuilder, 9, "Gotówka: Seria dokumentu wpłaty",
                        WizardModel.SelectedCashPaymentDocumentSerie,
                        EventCallback.Factory.Create<RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie>(this, value => WizardModel.SelectedCashPaymentDocumentSerie = value),
                        SelectedCashPaymentDocumentSerieError,
                        PaymentCashDocumentSerieDataSource);

                    RenderSelect(cashBuilder, 10, "Gotówka: Typ dokumentu wypłaty",
                        WizardModel.SelectedCashWithdrawalDocumentType,
                        EventCallback.Factory.Create<RetrieveDocumentTypesByCharacterQueryResponse.DocumentType>(this, OnCashWithdrawalDocumentTypeChanged),
                        SelectedCashWithdrawalDocumentTypeError,
                        WithdrawalCashDocumentTypeDataSource);

                    RenderSelect(cashBuilder, 11, "Gotówka: Seria dokumentu wypłaty",
                        WizardModel.SelectedCashWithdrawalDocumentSerie,
                        EventCallback.Factory.Create<RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie>(this, value => WizardModel.SelectedCashWithdrawalDocumentSerie = value),
                        SelectedCashWithdrawalDocumentSerieError,
                        WithdrawalCashDocumentSerieDataSource);
                }));
                gridBuilder.CloseComponent();

                // Numbering continues from the cash column so the grid fragment's two items stay
                // distinct, and the card fragment uses 15 to 20.
                gridBuilder.OpenComponent<MudItem>(12);
                gridBuilder.AddComponentParameter(13, "md", 6);
                gridBuilder.AddAttribute(14, "ChildContent", (RenderFragment)(cardBuilder =>
                {
                    RenderSelect(cardBuilder, 15, "Karta: Rejestr pieniężny",
                        WizardModel.SelectedCardPaymentRegistry,
                        EventCallback.Factory.Create<RetrieveAllPaymentRegistriesQueryReponse.PaymentRegistry>(this, OnCardPaymentRegistryChanged),
                        SelectedCardPaymentRegistryError,
                        PaymentRegistryDataSource);

                    RenderPaymentFormSelect(cardBuilder, 16,
                        WizardModel.SelectedCardPaymentRegistry?.Id,
                        WizardModel.CardPaymentFormId,
                        EventCallback.Factory.Create<int?>(this, value => WizardModel.CardPaymentFormId = value));

                    RenderSelect(cardBuilder, 17, "Karta: Typ dokumentu wpłaty",
                        WizardModel.SelectedCardPaymentDocumentType,
                        EventCallback.Factory.Create<RetrieveDocumentTypesByCharacterQueryResponse.DocumentType>(this, OnCardPaymentDocumentTypeChanged),
                        SelectedCardPaymentDocumentTypeError,
                        PaymentCardDocumentTypeDataSource);

                    RenderSelect(cardBuilder, 18, "Karta: Seria dokumentu wpłaty",
                        WizardModel.SelectedCardPaymentDocumentSerie,
                        EventCallback.Factory.Create<RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie>(this, value => WizardModel.SelectedCardPaymentDocumentSerie = value),
                        SelectedCardPaymentDocumentSerieError,
                        PaymentCardDocumentSerieDataSource);

                    RenderSelect(cardBuilder, 19, "Karta: Typ dokumentu wypłaty",
                        WizardModel.SelectedCardWithdrawalDocumentType,
                        EventCallback.Factory.Create<RetrieveDocumentTypesByCharacterQueryResponse.DocumentType>(this, OnCardWithdrawalDocumentTypeChanged),
                        SelectedCardWithdrawalDocumentTypeError,
                        WithdrawalCardDocumentTypeDataSource);

                    RenderSelect(cardBuilder, 20, "Karta: Seria dokumentu wypłaty",
                        WizardModel.SelectedCardWithdrawalDocumentSerie,
                        EventCallback.Factory.Create<RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie>(this, value => WizardModel.SelectedCardWithdrawalDocumentSerie = value),
                        SelectedCardWithdrawalDocumentSerieError,
                        WithdrawalCardDocumentSerieDataSource);
                }));
                gridBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Renders one MudSelect of T inside a region opened with the caller's sequence number.
        /// Value and ValueChanged form a two-way binding to the given callback, and the error
        /// string drives both the Error flag and ErrorText.
        /// </summary>
        private void RenderSelect<T>(RenderTreeBuilder builder, int sequence, string label, T value, EventCallback<T> valueChanged, string error, IEnumerable<T> items)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudSelect<T>>(0);
            builder.AddComponentParameter(1, "FullWidth", false);
            builder.AddComponentParameter(2, "Label", label);
            builder.AddComponentParameter(3, "TransformOrigin", Origin.TopCenter);
            builder.AddComponentParameter(4, "AnchorOrigin", Origin.BottomCenter);
            builder.AddComponentParameter(5, "Class", "formField");
            builder.AddComponentParameter(6, "AdornmentIcon", CustomIcons.ChevronDown);
            builder.AddComponentParameter(7, "Value", value);
            builder.AddComponentParameter(8, "ValueChanged", valueChanged);
            builder.AddComponentParameter(9, "Underline", false);
            builder.AddComponentParameter(10, "Variant", Variant.Text);
            builder.AddComponentParameter(11, "Error", !string.IsNullOrEmpty(error));
            builder.AddComponentParameter(12, "ErrorText", error);
            builder.AddAttribute(13, "ChildContent", (RenderFragment)(itemsBuilder =>
            {
                // A null list, such as a column's types before its registry is chosen, renders a
                // select with no options.
                if (items != null)
                {
                    foreach (var item in items)
                    {
                        // The same sequence number is reused for every item, as Blazor expects
                        // inside loops. AddContent renders each item's string form as its text.
                        itemsBuilder.OpenComponent<MudSelectItem<T>>(14);
                        itemsBuilder.AddComponentParameter(15, "Value", item);
                        itemsBuilder.AddAttribute(16, "ChildContent", (RenderFragment)(itemBuilder => itemBuilder.AddContent(17, item)));
                        itemsBuilder.CloseComponent();
                    }
                }
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Renders the PaymentFormSelect component in its own region, passing the registry Id plus
        /// a value and a ValueChanged callback for two-way binding.
        /// </summary>
        private void RenderPaymentFormSelect(RenderTreeBuilder builder, int sequence, int? registryId, int? value, EventCallback<int?> valueChanged)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<PaymentFormSelect>(0);
            builder.AddComponentParameter(1, "RegistryId", registryId);
            builder.AddComponentParameter(2, "Value", value);
            builder.AddComponentParameter(3, "ValueChanged", valueChanged);
            builder.CloseComponent();
            builder.CloseRegion();
        }
    }
}
