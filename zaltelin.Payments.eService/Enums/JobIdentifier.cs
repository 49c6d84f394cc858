/*
 * Numeric job codes for terminal requests, ranging from 20 to 39 with 28 absent. Reconciliation
 * shares value 21 with TransactionBeginning, so a parsed 21 cannot tell the two apart, and
 * ToString on it may return either name.
 */
namespace zaltelin.Payments.eService.Enums
{
    public enum JobIdentifier
    {
        StatusRead = 20,
        TransactionBeginning = 21,
        /// <summary>
        /// Zamknięcie dnia: rozpoczęcie transakcji (21) typu 31 (uzgodnienie)
        /// </summary>
        Reconciliation = TransactionBeginning,
        TransactionEnd = 22,
        DataInput = 23,
        DataReadFromBatch = 24,
        BatchSummaryRead = 25,
        GeneralInformationRead = 26,
        LastTransactionDataRead = 27,
        SetTimeout = 29,
        TransactionReport = 30,
        GivenCardsetsTransactionsReport = 31,
        SummaryReport = 32,
        TransactionAnalysis = 33,
        TransactionAnalysisDetails = 34,
        TransactionAnalysisSummary = 35,
        DCCTransactionAnalysis = 36,
        DCCTransactionAnalysisDetails = 37,
        DCCTransactionAnalysisSummary = 38,
        SetParameters = 39,
    }
}
