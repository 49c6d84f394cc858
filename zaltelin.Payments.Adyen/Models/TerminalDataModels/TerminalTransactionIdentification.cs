/*
 * A transaction identifier with its timestamp, as two public fields.
 */
namespace zaltelin.Payments.Adyen.Models.TerminalDataModels;

public class TerminalTransactionIdentification
{
    public string TransactionID;
    public DateTime TimeStamp;
}
