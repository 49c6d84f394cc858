namespace zaltelin.Payments.Abstractions.Enums
{
    public enum enumTransactionType
    {
        Sell = 1,
        Invalidation = 2,
        Return = 3,
        Preauthorization = 4,
        Completion = 5,
        Refund = 6,
        CashBack = 7,
        Reversal = '\n',
        Reconciliation = '\x1f',
        ConnectionTest = '!',
        ConnectionToTMS = '(',
        GiftcardActivation = '*',
        GiftcardBalanceCheck = '+',
        GiftcardTopup = ',',
        CloseDay = 'H',
        LastTransactionReport = 'I',
        PreauthorizationCancel = 'R',
        ExecuteFunction = 'U',
        IncrementalAuthorization = 'V',
        ReversalTransaction = '\x80'
    }
}
