/*
 * Asynchronous contract for a payment terminal link. SendTransactionAsync only returns a bool; the
 * fuller outcome is the TransactionWaitStatus from WaitForTransactionEnd. That wait is bounded by
 * a timeout and a cancellation token and can push TransactionIntermediateStatusMessage values
 * through progress. Other operations return bools, ITerminalData or IDailyReport objects.
 */
using System;
using System.Threading.Tasks;

namespace zaltelin.Payments.Abstractions.Interfaces
{
	public interface ITerminalConnection
	{
		Task<bool> SendTransactionAsync(Enums.enumTransactionType type, decimal value, string transactionId = null, int? operatorCode = null, string paymentTitle = null, int? STANNumber = null, string posData = null,  string requestServiceId = null, bool isBlikPayment = false, bool isFiscalServerUsed = false);
		Task<Models.TransactionWaitStatus> WaitForTransactionEnd(TimeSpan timeout, IProgress<Models.TransactionIntermediateStatusMessage> progress = null, System.Threading.CancellationToken cancellationToken = default);
		Task<bool> SendInitPackageAsync(bool inclusiveAccess = true, IProgress<string> progress = null);
		Task<ITerminalData> CheckLastPaymentStatus(string requestServiceId = null, bool isFiscalServerUsed = false, IProgress<string> progress = null);
		Task<IDailyReport> RetrieveDaylyReport(string serviceId = null);
		Task<bool> TestConnectionAsync(string serviceId = null);
		Task<bool> ReconciliationAsync();
		/// <summary>
		/// When currency is omitted, the string "PLN" is passed.
		/// </summary>
		Task<bool> Refund(decimal value, string currency = "PLN", string requestServiceId = null, string transactionId = null, bool isFiscalServerUsed = false, string posData = null);
		Task CloseAsync(string serviceId = null, IProgress<string> progress = null);
		Task<bool> CancelSellAsync(string serviceId = null);
		/// <summary>
		/// Alias names compare equal, so State == ConnectionState.Open holds whenever the state is
		/// Connected.
		/// </summary>
		Enums.ConnectionState State { get; }
    }
}
