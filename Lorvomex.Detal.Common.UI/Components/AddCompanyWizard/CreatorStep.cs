/*
 * Steps of the add-company wizard, in the order they are declared, from server details to payment
 * terminal.
 */
namespace Lorvomex.Detal.Common.UI.Components.AddCompanyWizard;
public enum CreatorStep
{
    ServerDetails,
    Login,
    DocumentTypes,
    StandaloneWarehouseDocumentSettings,
    PaymentSettings,
    AdditionalPaymentSettings,
    GiftCardSettings,
    FiscalPrinter,
    PaymentTerminal
}
