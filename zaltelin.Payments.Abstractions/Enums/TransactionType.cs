/*
 * Names the operations a terminal can be asked to run. Every distinct member has an explicit
 * value, several written as char literals ('H' is 72, '\x80' is 128), and the last block only adds
 * aliases, so reordering lines changes no value. Zero has no name, so default(enumTransactionType)
 * matches no member.
 */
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
        /// <summary>
        /// Distinct from Reversal, whose value is 10.
        /// </summary>
        ReversalTransaction = '\x80',
        WithdrawCash = 8,
        Deposit = 9,
        // nazwy typów z różnych wersji sterowników i klienta: te same operacje, te same wartości
        Sale = Sell, Payment = Sell,
        Authorization = Preauthorization, PreAuth = Preauthorization,
        Cashback = CashBack,
        Test = ConnectionTest,
        TrueTokenRequest = ConnectionToTMS,
        GiftCard_Activation = GiftcardActivation, GiftCard_Balance = GiftcardBalanceCheck, GiftCard_Topup = GiftcardTopup,
        AuthorizationCancel = PreauthorizationCancel,
        LastTransactionData = LastTransactionReport, CheckLastPayment = LastTransactionReport
    }
}
