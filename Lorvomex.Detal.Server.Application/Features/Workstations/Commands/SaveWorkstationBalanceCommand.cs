/*
 * MediatR request carrying a workstation's deposits, withdrawals and cash balance for one
 * operation date; init-only setters let these values be set only when the object is built.
 */
using MediatR;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Application.Features.Workstations.Commands;

public class SaveWorkstationBalanceCommand : IRequest<IResult>
{
    public int Workstation { get; init; }
    public decimal Deposits { get; init; }
    public decimal Withdrawals { get; init; }
    public decimal CashBalance { get; init; }
    public DateTime OperationDate { get; init; }
}
