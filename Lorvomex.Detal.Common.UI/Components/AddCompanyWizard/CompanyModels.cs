/*
 * Holds the state of a multi-step company setup wizard and checks its connection fields.
 * PrepareConfiguration builds an ordered list of steps from the CreatorStep values, dropping three
 * optional steps when their flags are off. NextStep and PreviousStep then move CurrentStep by
 * index through that list, starting from ServerDetails. The remaining properties collect what is
 * chosen on each step. CompanyWizzardModelValidator checks only the server address, name, login
 * and password.
 */
using System.Collections.Generic;
using FluentValidation;
using Lorvomex.Detal.Common.Application.Features.Settings.Responses;
using Lorvomex.Detal.Common.Application.Models;
using Lorvomex.Detal.Server.Application.Features.Common.Responses;
using Lorvomex.Detal.Server.Application.Features.Sales.Responses;
using Lorvomex.Detal.Server.Shared.Abstractions;
using Lorvomex.Detal.Server.Shared.Utilty;

namespace Lorvomex.Detal.Common.UI.Components.AddCompanyWizard
{
    public class CompanyWizardModel
    {
        /// <summary>
        /// Backing field for DefaultLogin, whose setter also copies the value into Login.
        /// </summary>
        private string? defaultLogin;

        /// <summary>
        /// Walks every CreatorStep value in the order the enum utility lists them and appends each
        /// one to AvailableSteps. AdditionalPaymentSettings, GiftCardSettings and
        /// StandaloneWarehouseDocumentSettings are added only when their matching flag is true. The
        /// list is not cleared first, so each call appends a further copy of the selected steps.
        /// Example: with only isGiftCardEnabled true, the other two optional steps are left out,
        /// and navigation passes straight over them.
        /// </summary>
        public void PrepareConfiguration(bool isGiftCardEnabled, bool isAdditionalPaymentEnabled, bool allowIssuingWarehouseDocumentWithoutSaleDocument)
        {
            foreach (var item in Lorvomex.Detal.Server.Shared.Utilty.Enum<CreatorStep>.ToList())
            {
                if (item.Enum == CreatorStep.AdditionalPaymentSettings)
                {
                    if (isAdditionalPaymentEnabled)
                    {
                        this.AvailableSteps.Add(CreatorStep.AdditionalPaymentSettings);
                    }
                }
                else if (item.Enum == CreatorStep.GiftCardSettings)
                {
                    if (isGiftCardEnabled)
                    {
                        this.AvailableSteps.Add(CreatorStep.GiftCardSettings);
                    }
                }
                else if (item.Enum == CreatorStep.StandaloneWarehouseDocumentSettings)
                {
                    if (allowIssuingWarehouseDocumentWithoutSaleDocument)
                    {
                        this.AvailableSteps.Add(CreatorStep.StandaloneWarehouseDocumentSettings);
                    }
                }
                else
                {
                    // Every step other than the three optional ones is always included.
                    this.AvailableSteps.Add(item.Enum);
                }
            }
        }

        /// <summary>
        /// Ordered steps used by NextStep and PreviousStep. It stays empty until
        /// PrepareConfiguration runs, and while it is empty navigation falls back to the raw enum
        /// values.
        /// </summary>
        private List<CreatorStep> AvailableSteps = new List<CreatorStep>();
        
        /// <summary>
        /// Starts enabled, and nothing in this class changes it.
        /// </summary>
        public bool IssueWarehouseDocumentEnable { get; set; } = true;

        /// <summary>
        /// Created empty, so entries can be added straight away.
        /// </summary>
        public Dictionary<int, int?> AdditionalPaymentFormIds { get; set; } = new Dictionary<int, int?>();

        public CompanyWizardModel() 
        {
            // A new model always starts on ServerDetails, whether or not PrepareConfiguration is
            // called later.
            this.CurrentStep = CreatorStep.ServerDetails;
        }

        //Step ServerAddress
        public string Address { get; set; }

        //Step ServerEndPoint
        public string Name { get; set; }
        /// <summary>
        /// While LoggedIn is false, setting a default also overwrites Login whenever the two
        /// differ. Once LoggedIn is true, Login is left as it is. Example: with LoggedIn false and
        /// Login empty, setting DefaultLogin to "abc" also sets Login to "abc".
        /// </summary>
        public string DefaultLogin
        {
            get { return defaultLogin; }
            set 
            {
                defaultLogin = value;
                if (value!=Login && !LoggedIn)
                {
                    Login = value;
                }
            }
        }
        public string EndpointName { get; set; }
        public int? WorkstationId { get; set; }

        //Step LoginCredentials
        public string Login { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// Controls DefaultLogin: while this is false, each new default is copied into Login.
        /// </summary>
        public bool LoggedIn { get; set; }

        /// <summary>
        /// Only the constructor, NextStep and PreviousStep change this.
        /// </summary>
        public CreatorStep CurrentStep { get; private set; }

        /// <summary>
        /// Moves to the step after CurrentStep in AvailableSteps. With [A, B, C] and CurrentStep B
        /// at index 1, the result is index 2, which is C. If CurrentStep is not in the list,
        /// IndexOf gives -1, so the result is index 0, the first step. On the last step the index
        /// equals Count, and the list indexer throws ArgumentOutOfRangeException, so callers must
        /// not call this there.
        /// </summary>
        public void NextStep()
        {
            if (AvailableSteps.Count == 0)
            {
                // Without a prepared list, steps follow the numeric enum values, so the optional
                // steps are not skipped.
                this.CurrentStep += 1;
                return;
            }
            this.CurrentStep = AvailableSteps[AvailableSteps.IndexOf(this.CurrentStep) + 1];
        }

        /// <summary>
        /// Moves to the step before CurrentStep. With [A, B, C] and CurrentStep C at index 2, the
        /// result is B. On the first step, or when CurrentStep is not in the list, the index
        /// becomes -1 or -2, and the indexer throws ArgumentOutOfRangeException.
        /// </summary>
        public void PreviousStep()
        {
            if (AvailableSteps.Count == 0)
            {
                // Unlike NextStep, the empty-list case jumps back to ServerDetails rather than
                // stepping one enum value down.
                this.CurrentStep = CreatorStep.ServerDetails;
                return;
            }
            this.CurrentStep = AvailableSteps[AvailableSteps.IndexOf(this.CurrentStep) - 1];
        }


        //Step EnterpriseSettings
        public RetrieveAllWarehousesQueryReponse.Warehouse SelectedWarehouse { get; set; }

        /// <summary>
        /// Receipt, invoice and standalone warehouse documents each keep their own department,
        /// document type, series, catalog, kind and marker. Receipt and invoice also keep a payment
        /// registry and payment form.
        /// </summary>
        public RetrieveAllDepartmentsQueryReponse.Department ReceiptSelectedDepartment { get; set; }

        public RetrieveAllPaymentRegistriesQueryReponse.PaymentRegistry ReceiptSelectedPaymentRegistry { get; set; }

        public RetrieveAllPaymentFormsByPaymentRegistryQueryReponse.PaymentForm ReceiptSelectedPaymentForm { get; set; }

        public RetrieveDocumentTypesByCharacterQueryResponse.DocumentType ReceiptSelectedDocumentType { get; set; }

        public RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie ReceiptSelectedDocumentSerie { get; set; }

        public RetrieveAllSaleCatalogsQueryResponse.Catalog ReceiptSelectedCatalog { get; set; }

        public RetrieveAllSaleKindsQueryResponse.Kind ReceiptSelectedKind { get; set; }

        public RetrieveAllSaleMarkersQueryResponse.Marker ReceiptSelectedMarker { get; set; }

        public RetrieveAllDepartmentsQueryReponse.Department InvoiceSelectedDepartment { get; set; }

        public RetrieveAllPaymentRegistriesQueryReponse.PaymentRegistry InvoiceSelectedPaymentRegistry { get; set; }

        public RetrieveAllPaymentFormsByPaymentRegistryQueryReponse.PaymentForm InvoiceSelectedPaymentForm { get; set; }

        public RetrieveDocumentTypesByCharacterQueryResponse.DocumentType InvoiceSelectedDocumentType { get; set; }

        public RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie InvoiceSelectedDocumentSerie { get; set; }

        public RetrieveAllSaleCatalogsQueryResponse.Catalog InvoiceSelectedCatalog { get; set; }

        public RetrieveAllSaleKindsQueryResponse.Kind InvoiceSelectedKind { get; set; }

        public RetrieveAllSaleMarkersQueryResponse.Marker InvoiceSelectedMarker { get; set; }

        public RetrieveDocumentTypesByCharacterQueryResponse.DocumentType StandaloneWarehouseSelectedDocumentType { get; set; }

        public RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie StandaloneWarehouseSelectedDocumentSerie { get; set; }

        public RetrieveAllDepartmentsQueryReponse.Department StandaloneWarehouseSelectedDepartment { get; set; }


        public RetrieveAllSaleKindsQueryResponse.Kind StandaloneWarehouseSelectedKind { get; set; }

        public RetrieveAllSaleCatalogsQueryResponse.Catalog StandaloneWarehouseSelectedCatalog { get; set; }

        public RetrieveAllSaleMarkersQueryResponse.Marker StandaloneWarehouseSelectedMarker { get; set; }



        //Step CashPaymentSettings
        public RetrieveDocumentTypesByCharacterQueryResponse.DocumentType SelectedCashPaymentDocumentType { get; set; }

        public RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie SelectedCashPaymentDocumentSerie { get; set; }

        public RetrieveDocumentTypesByCharacterQueryResponse.DocumentType SelectedCashWithdrawalDocumentType { get; set; }

        public RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie SelectedCashWithdrawalDocumentSerie { get; set; }

        public RetrieveAllPaymentRegistriesQueryReponse.PaymentRegistry SelectedCashPaymentRegistry { get; set; }

        /// <summary>
        /// Payment forms on this step and the card step are stored as nullable ids, not as selected
        /// response objects.
        /// </summary>
        public int? CashPaymentFormId { get; set; }


        //Step CardPaymentSettings
        public int? CardPaymentFormId { get; set; }

        public int? GiftCardPaymentFormId { get; set; }

        public RetrieveDocumentTypesByCharacterQueryResponse.DocumentType SelectedCardPaymentDocumentType { get; set; }

        public RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie SelectedCardPaymentDocumentSerie { get; set; }

        public RetrieveDocumentTypesByCharacterQueryResponse.DocumentType SelectedCardWithdrawalDocumentType { get; set; }

        public RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie SelectedCardWithdrawalDocumentSerie { get; set; }

        public RetrieveAllPaymentRegistriesQueryReponse.PaymentRegistry SelectedCardPaymentRegistry { get; set; }


        //Step GiftCards
        public RetrieveAllDepartmentsQueryReponse.Department SelectedGiftCardDepartment { get; set; }

        public RetrieveAllPaymentRegistriesQueryReponse.PaymentRegistry SelectedGiftCardRegistry { get; set; }

        public RetrieveDocumentTypesByCharacterQueryResponse.DocumentType SelectedGiftCardPaymentDocumentType { get; set; }

        public RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie SelectedGiftCardPaymentDocumentSerie { get; set; }

        public RetrieveDocumentTypesByCharacterQueryResponse.DocumentType SelectedGiftCardWarehouseDocumentType { get; set; }
        
        public RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie SelectedGiftCardWarehouseDocumentSerie { get; set; }

        //Step AdditionalPayments

        public Dictionary<int, RetrieveDocumentTypesByCharacterQueryResponse.DocumentType> SelectedAdditionalPaymentPaymentDocumentType { get; set; }

        /// <summary>
        /// This and the neighbouring additional-payment dictionaries have no initializer, so they
        /// are null until assigned, unlike AdditionalPaymentFormIds.
        /// </summary>
        public Dictionary<int, RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie> SelectedAdditionalPaymentPaymentDocumentSerie { get; set; }

        public Dictionary<int, RetrieveDocumentTypesByCharacterQueryResponse.DocumentType> SelectedAdditionalPaymentWithdrawalDocumentType { get; set; }

        public Dictionary<int, RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie> SelectedAdditionalPaymentWithdrawalDocumentSerie { get; set; }

        public Dictionary<int, RetrieveAllPaymentRegistriesQueryReponse.PaymentRegistry> SelectedAdditionalPaymentPaymentRegistry { get; set; }


        //Step Fiscalization

        public RetrieveFiscalProtocolsQueryResponse Protocol { get; set; }

        public RetrievePageCodingQueryResponse PageCoding { get; set; }

        /// <summary>
        /// The validator has no rules for the fiscal printer fields, and the port is 0 until set.
        /// </summary>
        public string FiscalPrinterIP { get; set; }

        public RetrieveLocalInterfacesQueryResponse LocalIpAddress { get; set; }

        public int FiscalPrinterPort { get; set; }

        //Step Prices

        public RetrieveAllSalePriceTypesQueryResponse.SalePriceType SelectedSalePriceType { get; set; }

        /// <summary>
        /// Terminal fields are plain values with no validation rules, and the port and key version
        /// are 0 until set.
        /// </summary>
        public POSSettingsModel.TerminalModelType SelectedModel { get; set; }
        public string TerminalId { get; set; }

        public string TerminalIp { get; set; }

        public int TerminalPort { get; set; }

        public string TerminalName { get; set; }
        public string TerminalKeyName { get; set; }
        public string TerminalKeyPassword { get; set; }

        public int TerminalKeyVersion { get; set; }

        public bool IsTerminalWithPrintout { get; set; }

    }

    /// <summary>
    /// Each rule carries its own user-facing message, and the other model properties have no rules
    /// here.
    /// </summary>
    public class CompanyWizzardModelValidator : AbstractValidator<CompanyWizardModel>
    {
        public CompanyWizzardModelValidator()
        {
            // ValidUrl comes from ValidatorExt and parses the string with Uri.TryCreate, and the
            // WithMessage after it replaces that validator's default message.
            RuleFor(w => w.Address).NotEmpty().WithMessage("Adres nie może być pusty")
                .ValidUrl().WithMessage("Adres nie jest prawidłowym adresem URL!");

            RuleFor(w => w.Name).NotEmpty().WithMessage("Nazwa nie może być pusta");

            RuleFor(w => w.Login).NotEmpty().WithMessage("Login nie może być pusty");

            RuleFor(W => W.Password).NotEmpty().WithMessage("Hasło nie może być puste");
        }
    }
}
