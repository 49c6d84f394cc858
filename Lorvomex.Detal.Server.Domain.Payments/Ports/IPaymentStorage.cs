/*
 * Declares the payment storage contract: one call issues a batch of payments for a sale document
 * keyed by Guid, another issues a deposit and returns its status.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Lorvomex.Detal.Server.Shared.WellKnown;
using Lorvomex.Detal.Server.Domain.Payments.Business;

namespace Lorvomex.Detal.Server.Domain.Payments.Ports;

public interface IPaymentStorage
{
    Task IssuePayments(Guid saleDocumentGuid, IEnumerable<SaleDocumentPayment> payments);

    /// <summary>
    /// The additional payment method id is nullable, so callers may issue a deposit without one.
    /// </summary>
    Task<AppEnums.PaymentStatus> IssueDeposit(int userId, int workstationId, int? AdditionalPaymentMethodId,
        decimal value, string description, AppEnums.PaymentType paymentType);
}
