/*
 * Holds the protocol's seven-digit message ID strings, grouped by direction. EcrToPos holds the
 * IDs of requests sent to the terminal, and PosToEcr holds the IDs of messages coming back from
 * it. The trailing comments give each message's protocol name.
 */
namespace zaltelin.Payments.PolCard.Enums
{
    public static class PolCardMessageIds
    {
        public static class EcrToPos
        {
            /// <summary>
            /// PolCardTransactionContentService writes this value and several other request IDs
            /// inline as literals, so editing a constant here does not change the requests it
            /// builds.
            /// </summary>
            public const string HelloExtended = "2841111";       // extendedHelloRequest
            public const string StartTransactionExtended = "2811111"; // extendedTransactionStartRequest
            public const string DisplayFeedback = "2821000";     // displayFeedback
            public const string CloseDay = "2881111";            // cutoffStartRequest
            public const string ReportStart = "2881311";         // reportStart
            public const string GetLastTransaction = "2811211";   // lastTransactionDataRequest
            public const string PrintRequest = "2821311";        // printRequest
            public const string PromptRequest = "2821211";       // promptRequest
            public const string BarcodeRequest = "2850011";      // barcodeRequest
            public const string GetSignature = "2921211";        // getSignatureRequest
            
        }

        public static class PosToEcr
        {
            public const string HelloResponseExtended = "2840100";  // extendedHelloResponse (int MSG_NO=4001)
            /// <summary>
            /// PolCardMapper.MapMessageToStatus compares against this value and ExtensionWait's
            /// value as inline literals, so editing either constant here does not change that
            /// mapping.
            /// </summary>
            public const string TransactionFinish = "2810000";// finishTransaction
            public const string DisplayMessage = "2820010";  // displayMessage
            public const string StopDisplay = "2820110";       // stopDisplay
            public const string ExtensionWait = "2830110";         // extensionWait
            public const string Error = "2830010";                 // error
            public const string LastTransactionData = "2810200";   // finishTransaction (with customData)
            public const string CutoffFinish = "2880300";          // reportFinish
            public const string PrintResponse = "2820300";         // printResponse
            public const string SignatureResponse = "2920200";     // getSignatureResponse  
        }
        
    }
}
