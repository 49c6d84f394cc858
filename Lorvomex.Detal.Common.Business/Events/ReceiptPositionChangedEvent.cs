/*
 * MediatR notification that pairs a receipt document with one of its positions; both are stored
 * exactly as passed and stay settable.
 */
namespace Lorvomex.Detal.Common.Business.Events;

using MediatR;
using Receipt;

public class ReceiptPositionChangedEvent : INotification
{
    public ReceiptPositionChangedEvent(ReceiptDocument parent, ReceiptPosition position)
    {
        Parent = parent;
        Position = position;
    }

    public ReceiptDocument Parent { get; set; }
    public ReceiptPosition Position { get; set; }
}
