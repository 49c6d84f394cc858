/*
 * Returns the payment forms of a registry as a list that is never null. Each PaymentForm exposes
 * its id through IHasId and renders as its name, followed by the day count when that count is
 * positive.
 */
using Lorvomex.Detal.Server.Shared.Interfaces;
using System.Collections.Generic;

namespace Lorvomex.Detal.Server.Application.Features.Common.Responses;
public class RetrieveAllPaymentFormsByPaymentRegistryQueryReponse
{
    public IReadOnlyList<PaymentForm> PaymentForms { get; }
    public RetrieveAllPaymentFormsByPaymentRegistryQueryReponse(IReadOnlyList<PaymentForm> paymentForms)
    {
        PaymentForms = paymentForms ?? [];
    }
    public class PaymentForm : IHasId
    {
        public int Id { get; init; }
        public string Name { get; init; }
        public int Days { get; init; }

        public override string ToString()
        {

            // Zero or negative days show the name alone. For example, Name "Transfer" with Days 14
            // gives "Transfer 14 dni", while Days 0 gives just "Transfer".
            if (Days <= 0)
                return Name;

            return Name + $" {Days} dni";
        }
    }
}
