/*
 * Transaction phase codes. The enum has no explicit base type, so it defaults to int. IsNull is
 * -1, so it stays apart from every real phase, which are all 0 or above.
 */
namespace zaltelin.Payments.PePUDP.Enums
{
    public enum TransactionPhase
    {
        AnalysisPackage = 0,
        CardReading = 1,
        CardAuthorization = 2,
        DocumentPrinting = 3,
        VoiceAuthorization = 4,
        WaitingForCardRemove = 5,
        WaitingForAdditionalData = 6,
        TransactionEnd = 9,
        ConnectionTry = 11,
        NovitusCash = 21,
        EndDayRequest = 30,
        DiagnosticInformation = 90,
        IsNull = -1
    }
}
