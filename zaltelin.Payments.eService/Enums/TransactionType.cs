namespace zaltelin.Payments.eService.Enums
{
    /// <summary>
    /// Hex and decimal literals share one code space, so GiftcardActivation 42 equals 0x2A. A new
    /// member must not reuse a value in either form.
    /// </summary>
    public enum TransactionType
    {
        Purchase = 1,
        Cashback = 3,
        Preauthorization = 4,
        Completion = 5,
        Refund = 6,
        Reversal = 0x0A,
        LastTransactionData = 0x1B,
        Reconciliation = 0x1F,
        ConnectionTest = 0x21,
        ConnectionToTMS = 0x28,
        GiftcardActivation = 42,
        GiftcardBalanceCheck = 43,
        GiftcardTopup = 44,
        /// <summary>
        /// Przerwanie wcześniej złożonej dyspozycji blokady środków poprzez zwolnienie ich z blokady.
        /// </summary> 
        PreauthorizationCancel = 0x52,
        /// <summary>
        /// Funkcja do wykorzystania w procesach w których wymagana będzie interaktywna wymiana informacji pomiędzy terminalem a oprogramowaniem.
        /// </summary> 
        ExecuteFunction = 0x55,
        IncrementalAuthorization = 0x56,
        ReversalTransaction = 0x80
    }
}
