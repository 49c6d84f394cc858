/*
 * Queues IssueReceiptCommand objects; ElementsInQueue gives the current count and EnqueueReceipt
 * returns a bool.
 */
using Lorvomex.Detal.Server.Application.Features.Sales.Commands;

namespace Lorvomex.Detal.Common.Application.Interfaces;
public interface IReceiptQueueService
{
    int ElementsInQueue { get; }
    Task<bool> EnqueueReceipt(IssueReceiptCommand command);
}
