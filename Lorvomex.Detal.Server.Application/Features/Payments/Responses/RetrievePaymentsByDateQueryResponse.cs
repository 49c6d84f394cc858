/*
 * Result of RetrievePaymentsByDateQuery: a read-only list of payment rows with code, time,
 * contractor, value and payment type as text.
 */
namespace Lorvomex.Detal.Server.Application.Features.Payments.Responses;

public class RetrievePaymentsByDateQueryResponse
{
    public IReadOnlyList<Payment> Payments { get; }

    /// <summary>
    /// A null argument is replaced by an empty list, so Payments is never null.
    /// </summary>
    public RetrievePaymentsByDateQueryResponse(IReadOnlyList<Payment> payments) => Payments = payments ?? new List<Payment>();

    public class Payment
    {
        public string Code { get; set; }
        public DateTime CreatedAt { get; set; }
        public string Contractor { get; set; }
        public decimal PaymentValue { get; set; }
        public string PaymentType { get; set; }
    }
}
