/*
 * Port that loads the PaymentCharacteristics for a workstation, optionally narrowed by an
 * additional payment method id.
 */
using Lorvomex.Detal.Server.Domain.Payments.Business.Values;
using System.Threading.Tasks;

namespace Lorvomex.Detal.Server.Domain.Payments.Ports
{
    public interface IPaymentCharacteristicsFactory
    {
        Task<PaymentCharacteristics> RetrievePaymentCharacteristicsForWorkstation(int workstationId, int? additionalPaymentMethodId);
    }
}
