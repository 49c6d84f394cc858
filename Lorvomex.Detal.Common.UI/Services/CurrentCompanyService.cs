/*
 * Holds the logged-in company's session and settings, and raises events on log-on, log-off and
 * company change. Callers fill the settings through the public setters. LoggedOn changes only
 * through LogOn and LogOff. Each event is raised after the state change, so handlers already see
 * the new values.
 */
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.Application.Models;
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Common.UI.Services;

public class CurrentCompanyService : ICurrentCompanyService
{
    public event CompanyEvent OnLoggedOn;

    public event CompanyEvent OnLoggedOff;

    public event CompanyEvent OnCompanyChanged;

    /// <summary>
    /// Only raises OnCompanyChanged; it changes no property itself.
    /// </summary>
    public void CompanyChanged()
    {
        OnCompanyChanged?.Invoke();
    }

    /// <summary>
    /// Clears the API address, the log-on flag, the company id and name and three notification
    /// flags, and resets VatNpSettings to VAT_7. Other properties, such as the account manager data
    /// and AdditionalPaymentMethods, keep their values.
    /// </summary>
    public void LogOff()
    {
        APIUri = null;
        LoggedOn = false;
        CompanyId = null;
        CompanyName = null;
        InformAboutOutOfStockProduct = false;
        InformAboutMissingClientCardBeforePayment = false;
        AllowIssuingWarehouseDocumentWithoutSaleDocument = false;
        VatNpSettings = LorvomexEnums.NonVatPositionSettings.VAT_7;

        OnLoggedOff?.Invoke();
    }

    /// <summary>
    /// Sets only the flag and raises the event, so every setting must already be assigned by then.
    /// </summary>
    public void LogOn()
    {
        LoggedOn = true;
        OnLoggedOn?.Invoke();
    }

    public Uri APIUri { get; set; }
    public int? CompanyId { get; set; }
    public string CompanyName { get; set; }
    public string AccountManagerName { get; set; }
    public string AccountManagerPhone { get; set; }
    public string AccountManagerEmail { get; set; }
    public string ClientNumber { get; set; }
    public bool IsDemo { get; set; }
    public bool AdyenTestMode { get; set; }
    public bool IsTest { get; set; }
    /// <summary>
    /// The private setter means only LogOn and LogOff can change this.
    /// </summary>
    public bool LoggedOn { get; private set; }
    public LorvomexEnums.SalePriceType SalePriceType { get; set; }
    public LorvomexEnums.NonVatPositionSettings VatNpSettings { get; set; }
    public bool RequireVerificationBeforeOpenDrawer { get; set; }
    public bool IncludeContractorDiscountPercentage { get; set; }
    /// <summary>
    /// Starts as an empty list, so reading it before any assignment gives no methods rather than
    /// null.
    /// </summary>
    public List<AdditionalPaymentMethod> AdditionalPaymentMethods { get; set; } = new();
    public bool IsAdditionalPaymentEnable { get; set; }
    public bool InformAboutOutOfStockProduct { get; set; }
    public bool InformAboutMissingClientCardBeforePayment { get; set; }
    public bool AllowIssuingWarehouseDocumentWithoutSaleDocument { get; set; }
    public bool IsGiftCardEnable { get; set; }
}
