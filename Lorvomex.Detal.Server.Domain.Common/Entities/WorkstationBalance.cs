/*
 * Entity holding one workstation's deposits, withdrawals and cash balance as decimals for an
 * operation date. The class computes none of them.
 */
using Lorvomex.Detal.DataAccess.Abstractions;

namespace Lorvomex.Detal.Server.Domain.Common.Entities;

public class WorkstationBalance : DefaultEntity
{
    public int WorkstationId { get; set; }
    public decimal Deposits { get; set; }
    public decimal Withdrawals { get; set; }
    public decimal CashBalance { get; set; }
    public DateTime OperationDate { get; set; }
}
