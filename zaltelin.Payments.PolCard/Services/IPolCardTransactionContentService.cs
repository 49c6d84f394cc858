namespace zaltelin.Payments.PolCard.Services
{
    /// <summary>
    /// Interfejs serwisu budującego treść wiadomości protokołu PolCard.
    /// </summary>
    public interface IPolCardTransactionContentService
    {
        /// <summary>
        /// Adds the two-byte length prefix. The other members return frame text meant to pass
        /// through it.
        /// </summary>
        byte[] PrepareMessage(string data);
        /// <summary>
        /// Response type 1. GetTestConnection sends type 2 in the same frame.
        /// </summary>
        string InitSession();
        string GetTestConnection();
        string GetAbortTransactionRequest();
        string GetLastPaymentStatusRequest();
        string GetCloseDayRequest();

        /// <summary>
        /// Tworzy zapytanie o rozpoczęcie nowej transakcji płatniczej.
        /// </summary>
        string GetPaymentRequest(
            string polCardType, 
            decimal value, 
            string transactionGuid, 
            string operatorCode, 
            string externalTransactionId = null);
    }
}
