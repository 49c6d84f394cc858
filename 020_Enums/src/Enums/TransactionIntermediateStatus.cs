namespace zaltelin.Payments.Abstractions.Enums
{
    public enum TransactionIntermediateStatus
    {
        CardReading,
        CardSignAuthorization,
        CardSignCheck,
        CardSignChecked,
        CardAuthorization,
        Connecting,
        WaitingForResponse,
        WaitingForCardRemove,
        CardRemoved,
        RaportData,
        CashierDialog,
        GotResponse,
        Printing,
        Printed,
        TransactionEnd,
		Unknown
    }
}
