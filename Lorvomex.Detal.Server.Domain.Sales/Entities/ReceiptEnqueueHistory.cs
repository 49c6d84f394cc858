
/*
 * History record of an enqueued receipt: its Guid, payload text, hash, UTC enqueue time, and
 * nullable Id and UserId.
 */
namespace Lorvomex.Detal.Server.Domain.Sales.Entities;

public class ReceiptEnqueueHistory
{
    public int? Id { get; set; }
    public Guid Guid { get; set; }
    public string Payload { get; set; } = string.Empty;
    public string Hash { get; set; } = string.Empty;
    public DateTime EnqueueDateUtc { get; set; }
    public int? UserId { get; set; }
}
