/*
 * Returns all payment registries as a list that is never null. Each PaymentRegistry is an
 * immutable record holding a code, a name, an optional default payment form id, an active flag and
 * a registry type.
 */
using Lorvomex.Detal.Server.Shared.Interfaces;
using Lorvomex.Detal.Server.Shared.WellKnown;
using System.Collections.Generic;

namespace Lorvomex.Detal.Server.Application.Features.Common.Responses;
public class RetrieveAllPaymentRegistriesQueryReponse
{
    public IReadOnlyList<PaymentRegistry> PaymentRegistries { get; }
    public RetrieveAllPaymentRegistriesQueryReponse(IReadOnlyList<PaymentRegistry> paymentRegistries)
    {
        PaymentRegistries = paymentRegistries ?? [];
    }

    public record PaymentRegistry(int Id, string Code, string Name, int? DefaultPaymentFormId, bool IsActive, LorvomexEnums.PaymentRegistryType Type) : IHasId
    {
        /// <summary>
        /// Number is only an alias that returns Code.
        /// </summary>
        public string Number => Code;
        /// <summary>
        /// For example, Code "K1" and Name "Main" display as "[K1] Main".
        /// </summary>
        public override string ToString() => '[' + Code + "] " + Name;
    }
}
