using System;

namespace zaltelin.Payments.eService.Enums
{
    /// <summary>
    /// Codes run without gaps from U+0000 to U+0019, then continue with space (U+0020) and '!'
    /// (U+0021). ApplicationInErrorState and ReconciliationNeeded jump to 128 and 129, above the
    /// single-character range.
    /// </summary>
    public enum TransactionStatus
    {
        /// <summary>
        /// At -1 this lies outside the char range, so no status code read as a character can ever
        /// map to it.
        /// </summary>
        IsNull = -1,
        /// <summary>
        /// Ready U+0000
        /// </summary>
        Ready = '\x00',
        /// <summary>
        /// Wait Card U+0001
        /// </summary>
        WaitCard = '\x01',
        /// <summary>
        /// Wait PIN U+0002
        /// </summary>
        WaitPIN = '\x02',
        /// <summary>
        /// Wait EMV App U+0003
        /// </summary>
        WaitEMVApp = '\x03',
        /// <summary>
        /// Wait Host U+0004
        /// </summary>
        WaitHost = '\x04',
        /// <summary>
        /// Wait Sign U+0005
        /// </summary>
        WaitSign = '\x05',
        /// <summary>
        /// Wait TrEnd U+0006
        /// </summary>
        WaitTrEnd = '\x06',
        /// <summary>
        /// Wait NoCard U+0007
        /// </summary>
        WaitNoCard = '\x07',
        /// <summary>
        /// Wait Busy U+0008
        /// </summary>
        WaitBusy = '\x08',
        /// <summary>
        /// InProgress U+0009
        /// </summary>
        InProgress = '\x09',
        /// <summary>
        /// Wait Copy U+000A
        /// </summary>
        WaitCopy = '\x0A',
        /// <summary>
        /// Wait AuthCode U+000B
        /// </summary>
        WaitAuthCode = '\x0B',
        /// <summary>
        /// Wait Action U+000C
        /// </summary>
        WaitAction = '\x0C',
        /// <summary>
        /// BatchCompleted U+000D
        /// </summary>
        BatchCompleted = '\x0D',
        /// <summary>
        /// DCCCurrency
        /// </summary>
        DCCCurrency = '\x0E',
        /// <summary>
        /// CashBackValue
        /// </summary>
        CashBackValue = '\x0F',
        /// <summary>
        /// Used internaly
        /// </summary>
        UsedInternaly = '\x10',
        /// <summary>
        /// UsedInternaly1 and UsedInternaly2 fill the gaps, so every code up to U+0021 has a name.
        /// </summary>
        UsedInternaly1 = '\x11',
        /// <summary>
        /// TransactionAccepted
        /// </summary>
        TransactionAccepted = '\x12',
        UsedInternaly2 = '\x13',
        /// <summary>
        /// WaitingForValue
        /// </summary>
        WaitingForValue = '\x14',
        /// <summary>
        /// WaitingForSelection
        /// </summary>
        WaitingForSelection = '\x15',
        /// <summary>
        /// AskingECRToPrintData
        /// </summary>
        AskingECRToPrintData = '\x16',
        /// <summary>
        /// PresentingZenCardOffer
        /// </summary>
        PresentingZenCardOffer = '\x17',
        /// <summary>
        /// WaitingForFid
        /// </summary>
        WaitingForFid = '\x18',
        /// <summary>
        /// AskingECRToReceiveData
        /// </summary>
        AskingECRToReceiveData = '\x19',
        /// <summary>
        /// AskingECRToProvideData
        /// </summary>
        AskingECRToProvideData = ' ',
        /// <summary>
        /// ZencardContinue
        /// </summary>
        ZencardContinue = '!',

        /// <summary>
        /// ApplicationInErrorState
        /// </summary>
        ApplicationInErrorState = 128,
        /// <summary>
        /// ReconciliationNeeded
        /// </summary>
        ReconciliationNeeded = 129

    }
}
