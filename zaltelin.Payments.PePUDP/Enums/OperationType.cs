/*
 * Operation codes held as int. The members are not listed in numeric order, since 70, 71 and 80
 * come after 90. ReadMifareCard is 10, the same number that PrepareMifareCardRead writes as its
 * DF01 value.
 */
namespace zaltelin.Payments.PePUDP.Enums
{
    public enum OperationType : int
    {
        ApplicationLaunch = 1,
        CryptographicOperation = 5,
        ReadMifareCard = 10,
        TransactionEnd = 51,
        ProgressInformation = 52,
        AdditionalData = 54,
        ReportHeader = 55,
        ReportDataRecord = 56,
        PrintDocument = 57,
        OperationAbording = 90,
        CashierDialogue = 70,
        CashierDialogueResult = 71,
        PrintLastDocument = 80,
        ConnectionTest = 99
    }
}
