/*
 * Row shape for the pos.AdyenTerminalRequest table, recording a terminal transaction's identifiers
 * and date.
 */
using System;

namespace Lorvomex.Detal.Server.Domain.Payments.Entities;

public class AdyenTerminalRequest
{
    public int? Id { get; set; }
    public Guid? TransactionGuid { get; set; }
    public string ServiceId { get; set; }
    public string PoiId { get; set; }
    public DateTime TransactionDate { get; set; }
}
