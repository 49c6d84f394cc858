/*
 * Result of RetrieveCashBalanceByDateQuery: a read-only list of cash balance rows, each giving a
 * registry's deposits, withdrawals and opening and closing values.
 */
namespace Lorvomex.Detal.Server.Application.Features.Payments.Responses;

public class RetrieveCashBalanceByDateQueryResponse
{
    public IReadOnlyList<CashBalance> CashBalances { get; }

    public RetrieveCashBalanceByDateQueryResponse(IReadOnlyList<CashBalance> cashBalances) =>
        CashBalances = cashBalances ?? new List<CashBalance>();

    public class CashBalance
    {
        public int RegistryId { get; init; }
        public string RegistryName { get; init; }
        public decimal Deposits { get; init; }
        public decimal Withdrawals { get; init; }
        public decimal OpeningValue { get; init; }
        public decimal ClosingValue { get; init; }
    }
}
