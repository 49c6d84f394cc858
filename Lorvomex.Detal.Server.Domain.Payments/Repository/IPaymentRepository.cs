/*
 * Defines a repository contract that issues one sale-document payment at a time, unlike the
 * storage port's batch call.
 */
using System.Threading.Tasks;
using Lorvomex.Detal.Server.Domain.Payments.Business;

namespace Lorvomex.Detal.Server.Domain.Payments.Repository;

public interface IPaymentRepository
{
    Task IssueAsync(SaleDocumentPayment payment);
}
