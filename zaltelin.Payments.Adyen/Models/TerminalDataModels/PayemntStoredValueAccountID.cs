/*
 * Identifies a stored-value account by type, provider, owner, expiry date as text, a list of entry
 * modes, identification type and the ID itself.
 */
using zaltelin.Payments.Adyen.Enums;

namespace zaltelin.Payments.Adyen.Models.TerminalDataModels;

public class PayemntStoredValueAccountID
{
    public AdyenStoredValueAccountType StoredValueAccountType;
    public string StoredValueProvider;
    public string OwnerName;
    public string ExpiryDate;
    public List<AdyenEntryModeType> EntryMode;
    public AdyenIdentificationType IdentificationType;
    public string StoredValueID;
}
