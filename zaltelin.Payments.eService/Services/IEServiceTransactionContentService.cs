/*
 * Contract for building terminal requests. Each string-returning method produces the text for one
 * job. PrepareMessage is the only method returning bytes, and converts a string into a byte array.
 * Every string-returning method takes a cash register number that defaults to "1".
 */
using zaltelin.Payments.eService.Enums;

namespace zaltelin.Payments.eService.Services
{
    public interface IEServiceTransactionContentService
    {
        byte[] PrepareMessage(string data);
        string TerminalStatusRead(string cashRegisterNumber = "1");
        string LastTransactionData(string desiredTransactionIndex = "1", string cashRegisterNumber = "1");
        /// <summary>
        /// Value is the decimal amount; transactionTitle is optional and defaults to null.
        /// </summary>
        string PrepareTransaction(JobIdentifier command, TransactionType type, decimal value, string cashRegisterNumber = "1", string transactionTitle = null);
        string ReadBatchData(int transactoionIndex = 1, string cashRegisterNumber = "1");
        string TransactionEnd(string cashRegisterNumber = "1");
        string BatchSummary(string cashRegisterNumber = "1");
        string Reconciliation(string cashRegisterNumber = "1");
        string TransactionReportAnalysisGenerate(string cashRegisterNumber = "1");
        string TransactionReportCardsetsTransactions(int transactoionIndex = 1, string cashRegisterNumber = "1");
        string TransactionReportTotalSummary(string cashRegisterNumber = "1");
        string DataInput(int sequencePromptNumber, bool IsSignWeryfied, string cashRegisterNumber = "1");
    }
}
