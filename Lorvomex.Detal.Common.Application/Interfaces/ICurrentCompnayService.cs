/*
 * Contract for the currently selected company: its API address, id, contact and client data, sale
 * and payment flags, and a list of extra payment methods, mostly settable. LoggedOn is read-only
 * and sits beside LogOn and LogOff, while three events of the async CompanyEvent delegate let
 * subscribers react to logon, logoff and company changes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Lorvomex.Detal.Server.Shared.CacheEntities;
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Common.Application.Interfaces
{
    /// <summary>
    /// Handlers return Task; invoking a multicast CompanyEvent directly yields only the last
    /// handler's Task, so awaiting every handler requires walking GetInvocationList.
    /// </summary>
    public delegate Task CompanyEvent();

    public interface ICurrentCompanyService
    {
        Uri? APIUri { get; set; }
        int? CompanyId { get; set; }
        bool LoggedOn { get; }
        bool IsDemo { get; set; }
        bool AdyenTestMode { get; set; }
        bool IsTest { get; set; }
        string? AccountManagerName { get; set; }
        string? AccountManagerPhone { get; set; }
        string? AccountManagerEmail { get; set; }
        string? ClientNumber { get; set; }
        string? CompanyName { get; set; }
        public LorvomexEnums.SalePriceType SalePriceType { get; set; }
        public LorvomexEnums.NonVatPositionSettings VatNpSettings { get; set; }
        bool IsAdditionalPaymentEnable { get; set; }
        bool IsGiftCardEnable { get; set; }
        bool RequireVerificationBeforeOpenDrawer { get; set; }
        bool IncludeContractorDiscountPercentage { get; set; }
        public bool InformAboutOutOfStockProduct { get; set; }
        public bool InformAboutMissingClientCardBeforePayment { get; set; }
        public bool AllowIssuingWarehouseDocumentWithoutSaleDocument { get; set; }
        public List<Models.AdditionalPaymentMethod> AdditionalPaymentMethods { get; set; }

        event CompanyEvent? OnLoggedOn;
        event CompanyEvent? OnLoggedOff;
        event CompanyEvent? OnCompanyChanged;

        void LogOn();
        void LogOff();
        void CompanyChanged();
    }
}
