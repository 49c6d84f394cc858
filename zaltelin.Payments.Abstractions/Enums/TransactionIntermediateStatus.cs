/*
 * Lists the stages a card transaction can report while it is in progress. The first sixteen
 * members take implicit values 0 to 15, then eleven more take 16 to 26. Every later name is an
 * alias set equal to one of these, so CardInserted == CardReading and both equal 0. Because
 * aliases share a value, ToString or Enum.GetName on such a value can return any one of its names.
 * A switch also cannot list two aliases of the same value as separate cases.
 */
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
		Unknown,
        /// <summary>
        /// These implicit values continue from Unknown = 15, so Processing is 16 and
        /// ResumeCommunication is 26; inserting a member above them shifts every later value and
        /// every alias that points at them.
        /// </summary>
        Processing, CardPin, ConfirmPrinting, ReceiptPrintedWaitingForClient, SignVerificationFailed, TransactionChoosingPaymentMethod,
        IdenityConfirmationProcessed, DataRequestCompleted, ManualCard_SelectInput, ManualCard_WaitForCustomerInput, ResumeCommunication,
        // nazwy stanów z różnych wersji sterowników i klienta: te same stany, te same wartości
        WaitingForCard = CardReading, TransactionWaitingForCard = CardReading, ReadCardData = CardReading, ReaddingCardData = CardReading, ManualCard_Start = CardReading, CardInserted = CardReading,
        WaitingForSignature = CardSignAuthorization, SignatureQuestionReceived = CardSignAuthorization, ManualCard_SignatureVerify = CardSignAuthorization,
        WaitingForSignVerification = CardSignCheck, SignatureFinishedMessageReceived = CardSignCheck,
        WaitingForSignVerificationCompleted = CardSignChecked, SignatureAccepted = CardSignChecked, SignResult = CardSignChecked,
        WaitingForAuthorization = CardAuthorization, CashierCardAuthorization = CardAuthorization,
        CommunicationStarted = Connecting, ConnectingToProvider = Connecting, ConnectingToTheAcquirer = Connecting, TransactionStartMessageReceived = Connecting,
        WaitingForCardTask = WaitingForResponse, ManualCard_WaitCardData = WaitingForResponse,
        WaitingForCardRemoval = WaitingForCardRemove, RemoveCardQuestion = WaitingForCardRemove, QuestionAboutRemovingCardReceived = WaitingForCardRemove, RemoveCardData = WaitingForCardRemove, ManualCard_Finished = WaitingForCardRemove,
        TransactionCashierMessage = CashierDialog,
        TransactionPrinting = Printing, PrintReceiptMessageReceived = Printing, PrintingResult = Printing,
        ReceiptPrintedWaitingForReceipt = Printed, TransactionPrintEndMessageReceived = Printed,
        Completed = TransactionEnd,
        Other = Unknown, UnfinedIntermediateStatus = Unknown, InProgressUnknown = Unknown,
        TransactionInProgress = Processing, Information_Progress = Processing, Information_ProcessingAfterDone = Processing, TransactionFinalizing = Processing, PartlyFinedIntermediateStatus = Processing,
        /// <summary>
        /// A new member added below this line without an initializer would take CardPin + 1 = 18,
        /// the same value as ConfirmPrinting.
        /// </summary>
        PINQuestionReceived = CardPin, ManualCard_PINCheck = CardPin
    }
}
