/*
 * Flat data carrier for one payment registry row; DefaultPaymentFormId may be null, and Type holds
 * the LorvomexEnums registry kind.
 */
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Server.Domain.Common.Data
{
    public class RetrieveAllPaymentRegistriesQueryDto
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public int? DefaultPaymentFormId { get; set; }
        public bool IsActive { get; set; }
        public LorvomexEnums.PaymentRegistryType Type { get; set; }
    }
}
