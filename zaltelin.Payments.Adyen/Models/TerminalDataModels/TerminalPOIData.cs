/*
 * The POI-side transaction identification and the reconciliation ID for a payment.
 */
namespace zaltelin.Payments.Adyen.Models.TerminalDataModels;

public class TerminalPOIData
{
    public TerminalTransactionIdentification POITransactionID;
    public string POIReconciliationID;
}
