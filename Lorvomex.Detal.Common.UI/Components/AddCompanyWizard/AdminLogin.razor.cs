/*
 * Logs an administrator in as one step of a company-setup wizard, then loads the company's
 * settings into the shared current-company service. Validate is the entry point. It skips
 * everything once the wizard model is marked logged in, checks that login and password are filled,
 * and sends a LoginCommand through the mediator. On success it calls SelectedCompanyChanged before
 * LogOn and before setting LoggedIn. SelectedCompanyChanged queries system information for the
 * wizard's address and either copies the returned settings or resets them to defaults. It also
 * seeds the wizard's per-payment-method selections and then raises CompanyChanged.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Lorvomex.Detal.Common.Application.Features.Auth.Commands;
using Lorvomex.Detal.Common.Application.Features.Common.Queries;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.Application.Models;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Server.Shared.Wrappers;
using System.Linq;
using Lorvomex.Detal.Server.Shared.WellKnown;
using Lorvomex.Detal.Server.Shared.Extensions;
using static Lorvomex.Detal.Server.Application.Features.Common.Queries.RetrieveSystemInformationQuery;

namespace Lorvomex.Detal.Common.UI.Components.AddCompanyWizard;

public partial class AdminLogin : ComponentBase, ICompanyWizardStep
{
    [Inject] private IReceiptQueueService ReceiptQueue { get; set; }
    [Inject] private IOSKService OSKService { get; set; }
    [Inject] private INavigationService NavigationService { get; set; }
    [Inject] private IWaiterService WaiterService { get; set; }
    [Inject] private IDialogMessageService DialogMessageService { get; set; }
    [Inject] private MediatR.IMediator Mediator { get; set; }
    [Inject] private IBarcodeScannerService BarcodeScanner { get; set; }
    [Inject] private IWebApplicationStyleSupplier StyleSupplier { get; set; }

    /// <summary>
    /// Validate sets these messages for the view, and null means no error; they are only recomputed
    /// when Validate gets past the logged-in check.
    /// </summary>
    public string PasswordError { get; set; }
    public string LoginError { get; set; }
    [Inject] public ICurrentCompanyService CurrentCompanyService { get; set; }

    [Parameter]
    public CompanyWizardModel WizardModel { get; set; }

    /// <summary>
    /// The column count is fixed at one and is reported through the wizard step interface.
    /// </summary>
    public int Columns => 1;

    public async Task<bool> Validate()
    {
        try
        {
            // Once logged in, later calls return true without sending the login again, and the
            // error messages keep their last values.
            if (WizardModel.LoggedIn)
            {
                return true;
            }

            // Both fields are checked before returning, so both messages can show at once: an
            // empty login with a filled password sets only LoginError and returns false.
            LoginError = string.IsNullOrEmpty(WizardModel.Login) ? "Login nie może byc pusty" : null;
            PasswordError = string.IsNullOrEmpty(WizardModel.Password) ? "Hasło nie może byc puste" : null;
            if (!string.IsNullOrEmpty(LoginError) || !string.IsNullOrEmpty(PasswordError))
            {
                return false;
            }

            // WorkstationId must hold a value here, because reading Value on an empty nullable
            // throws.
            var loginResult = await Mediator.Send(
                new LoginCommand(WizardModel.Login, WizardModel.Password, WizardModel.WorkstationId.Value));

            if (loginResult.IsSuccess)
            {
                // The company settings are loaded before LogOn is called and before LoggedIn is
                // set, so the service already holds them at both points.
                await SelectedCompanyChanged();
                CurrentCompanyService.LogOn();
                WizardModel.LoggedIn = true;
                return true;
            }
            else
            {
                // A failed login shows the server's message under the password field, and
                // LoginError stays null.
                PasswordError = loginResult.Message;
                return false;
            }
        }
        finally
        {
            // Runs after every outcome, including an exception from the mediator, so the error
            // messages are re-rendered.
            StateHasChanged();
        }
    }

    /// <summary>
    /// Any exception is caught and discarded, so Validate still goes on to LogOn. An exception
    /// thrown partway through leaves the settings half-copied and skips CompanyChanged.
    /// </summary>
    private async Task SelectedCompanyChanged()
    {
        try
        {
            var companyInformation =
                new CustomRetrieveSystemInformationQuery(WizardModel.Address);
            var systemInformation =
                await Mediator.Send(companyInformation);
            if (systemInformation.IsSuccess)
            {
                CurrentCompanyService.ClientNumber = systemInformation.Data.ClientNumber;
                CurrentCompanyService.AccountManagerName = systemInformation.Data.AccountManagerName;
                CurrentCompanyService.AccountManagerPhone = systemInformation.Data.AccountManagerPhone;
                CurrentCompanyService.AccountManagerEmail = systemInformation.Data.AccountManagerEmail;
                CurrentCompanyService.IsDemo = systemInformation.Data.IsDemo;
                CurrentCompanyService.IsTest = systemInformation.Data.IsTest;
                CurrentCompanyService.SalePriceType = systemInformation.Data.SalePriceType;
                CurrentCompanyService.VatNpSettings = systemInformation.Data.VatNpSettings;
                // Each returned method's Id must hold a value for this projection.
                CurrentCompanyService.AdditionalPaymentMethods = systemInformation.Data.AdditionalPaymentMethods.Select(x => new Common.Application.Models.AdditionalPaymentMethod(x.Id.Value, x.Name)).ToList();

                // The feature counts as enabled only if the server flag is set and at least one
                // method exists: a true flag with zero methods gives false.
                CurrentCompanyService.IsAdditionalPaymentEnable = systemInformation.Data.IsAdditionalPaymentMethodEnable && CurrentCompanyService.AdditionalPaymentMethods.Count >= 1;

                CurrentCompanyService.IsGiftCardEnable = systemInformation.Data.IsGiftCardEnable;
                CurrentCompanyService.RequireVerificationBeforeOpenDrawer = systemInformation.Data.RequireVerificationBeforeOpenDrawer;
                CurrentCompanyService.IncludeContractorDiscountPercentage = systemInformation.Data.IncludeContractorDiscountPercentage;
                CurrentCompanyService.InformAboutMissingClientCardBeforePayment = systemInformation.Data.InformAboutMissingClientCardBeforePayment;
                CurrentCompanyService.AllowIssuingWarehouseDocumentWithoutSaleDocument = systemInformation.Data.AllowIssuingWarehouseDocumentWithoutSaleDocument;
                // This runs after the three flags above are stored, so the wizard configuration
                // sees the values just loaded.
                WizardModel.PrepareConfiguration(CurrentCompanyService.IsGiftCardEnable, CurrentCompanyService.IsAdditionalPaymentEnable, CurrentCompanyService.AllowIssuingWarehouseDocumentWithoutSaleDocument);

                // One entry is made per additional payment method, keyed by its id, with a null
                // selection. Methods with ids 3 and 7 give two entries in each of these
                // dictionaries, and a duplicate id makes ToDictionary throw into the catch above.
                WizardModel.SelectedAdditionalPaymentPaymentRegistry = CurrentCompanyService.AdditionalPaymentMethods.ToDictionary(x => x.Id, _ => default(Server.Application.Features.Common.Responses.RetrieveAllPaymentRegistriesQueryReponse.PaymentRegistry));
                WizardModel.SelectedAdditionalPaymentPaymentDocumentType = CurrentCompanyService.AdditionalPaymentMethods.ToDictionary(x => x.Id, _ => default(Server.Application.Features.Common.Responses.RetrieveDocumentTypesByCharacterQueryResponse.DocumentType));
                WizardModel.SelectedAdditionalPaymentPaymentDocumentSerie = CurrentCompanyService.AdditionalPaymentMethods.ToDictionary(x => x.Id, _ => default(Server.Application.Features.Common.Responses.RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie));

                WizardModel.SelectedAdditionalPaymentWithdrawalDocumentType = CurrentCompanyService.AdditionalPaymentMethods.ToDictionary(x => x.Id, _ => default(Server.Application.Features.Common.Responses.RetrieveDocumentTypesByCharacterQueryResponse.DocumentType));
                WizardModel.SelectedAdditionalPaymentWithdrawalDocumentSerie = CurrentCompanyService.AdditionalPaymentMethods.ToDictionary(x => x.Id, _ => default(Server.Application.Features.Common.Responses.RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie));

            }
            else
            {
                // When the query fails, settings go back to defaults: no client or manager data,
                // no additional methods, every flag off, gross sale prices, and the
                // CalculateAsVat23 non-VAT setting. The wizard's selection dictionaries are left
                // as they were.
                CurrentCompanyService.ClientNumber = null;
                CurrentCompanyService.AccountManagerName = null;
                CurrentCompanyService.AccountManagerPhone = null;
                CurrentCompanyService.AccountManagerEmail = null;
                CurrentCompanyService.IsDemo = false;
                CurrentCompanyService.IsTest = false;
                CurrentCompanyService.AdditionalPaymentMethods = new();
                CurrentCompanyService.IsAdditionalPaymentEnable = false;
                CurrentCompanyService.IsGiftCardEnable = false;
                CurrentCompanyService.RequireVerificationBeforeOpenDrawer = false;
                CurrentCompanyService.IncludeContractorDiscountPercentage = false;
                CurrentCompanyService.InformAboutMissingClientCardBeforePayment = false;
                CurrentCompanyService.AllowIssuingWarehouseDocumentWithoutSaleDocument = false;
                CurrentCompanyService.SalePriceType = Server.Shared.WellKnown.LorvomexEnums.SalePriceType.Gross;
                CurrentCompanyService.VatNpSettings = Server.Shared.WellKnown.LorvomexEnums.NonVatPositionSettings.CalculateAsVat23;
            }

            // Listeners are notified after either branch, so they see either the loaded settings
            // or the defaults.
            CurrentCompanyService.CompanyChanged();
        }
        catch
        {
        }
    }
}
