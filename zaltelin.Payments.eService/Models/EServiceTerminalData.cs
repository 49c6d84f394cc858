/*
 * Carries one parsed terminal response. It holds the job it answers, completion and transaction
 * status, a validity flag and a prompt number. Optional nested parts cover prompt constraints,
 * terminal identity, transaction details and the daily report. ToString builds a one-line summary.
 */
using zaltelin.Payments.eService.Enums;
using System.Security;

namespace zaltelin.Payments.eService.Models
{
    public class EServiceTerminalData : zaltelin.Payments.Abstractions.Interfaces.ITerminalData
    {
        public bool IsValid { get; set; }
        public JobIdentifier Command { get; set; }
        public CompletionStatus TransactionCompletionStatus { get; set; }
        public TransactionStatus TransactionStatus { get; set; }
        public int SequencePromptNumber { get; set; }
        /// <summary>
        /// Prompt constraints (character counts, allowed characters and keys, prompt text) of type
        /// TerminalStatus.
        /// </summary>
        public TerminalStatus AdditionaTransactionData { get; set; }
        public TerminalGeneralInformation GeneralInformation { get; set; }
        public TransactionData TransactionData { get; set; }
        public DailyReport DailyReportData { get; set; }

        /// <summary>
        /// Always prints Command, completion status, transaction status and IsValid, then appends
        /// each nested part only when it is non-null; SequencePromptNumber and DailyReportData
        /// never appear.
        /// </summary>
        public override string ToString()
        {
            var toReturn = $"Command {Command}" +
                $", TransactionCompletionType {TransactionCompletionStatus}" +
                $", TransactionStatus {TransactionStatus}" +
                $", IsValid {IsValid}";

            if (AdditionaTransactionData != null)
            {
                toReturn += $", AdditionaTransactionData [{AdditionaTransactionData}]";
            }
            if (GeneralInformation != null)
            {
                toReturn += $", GeneralInformation [{GeneralInformation}]";
            }
            if (TransactionData != null)
            {
                // TransactionData is printed under the label TransactionEnd.
                toReturn += $", TransactionEnd [{TransactionData}]";
            }

            return toReturn;
        }
    }
}
