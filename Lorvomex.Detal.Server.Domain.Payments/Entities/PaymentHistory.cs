/*
 * Row shape for the pos.PaymentHistory table: one payment event with its UTC date, user, type,
 * operation, amount and status.
 */
using System;
using static Lorvomex.Detal.Server.Shared.WellKnown.AppEnums;

namespace Lorvomex.Detal.Server.Domain.Payments.Entities;

public class PaymentHistory
{
    public int? Id { get; set; }
    public Guid Guid { get; set; }
    public DateTime DateUtc { get; set; }
    public int? UserId { get; set; }
    public int? PaymentId { get; set; }
    public PaymentType PaymentType { get; set; }
    public PaymentOperationType OperationType { get; set; }
    public decimal Value { get; set; }
    public PaymentStatus Status { get; set; }
}
