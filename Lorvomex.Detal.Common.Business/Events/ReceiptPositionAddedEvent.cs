/*
 * MediatR notification that carries the receipt document and the line just added to it.
 * ReceiptPositionList.AddElement publishes it after numbering and attaching that line.
 */
using MediatR;
using Lorvomex.Detal.Common.Business.Receipt;

namespace Lorvomex.Detal.Common.Business.Events;

public class ReceiptPositionAddedEvent : INotification
{
    public ReceiptPositionAddedEvent(ReceiptDocument parent, ReceiptPosition position)
    {
        Parent = parent;
        Position = position;
    }

    public ReceiptDocument Parent { get; set; }
    public ReceiptPosition Position { get; set; }
}
