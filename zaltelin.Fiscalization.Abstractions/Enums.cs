namespace zaltelin.Fiscalization.Abstractions.Enums
{
    /// <summary>Strona kodowa drukarki (wartość zapisywana w ustawieniach stanowiska).</summary>
    public enum PageCoding
    {
        /// <summary>
        /// The number is stored in workstation settings, so existing values must not change.
        /// </summary>
        DrukarkaMazovia = 0,
        DrukarkaWindows1250 = 1,
        DrukarkaLatin2 = 2,
    }

    public enum CalculatingDiscountType { FromQuantity, FromAmount }

    public enum DeviceStatus { ReadyForFiscalOperations, WaitingForUser, PrinterInMenuMode, Error }

    /// <summary>
    /// No members, so only the default value 0 exists.
    /// </summary>
    public enum CommunicationInterfaceStatus { }

    /// <summary>
    /// Only 1 is named, so a default of 0 has no name.
    /// </summary>
    public enum TransactionType { SuspenedTransaction = 1 }

    public enum StornoType { CancelEntireBill = 1 }

    public enum Barcode2dPrinting { None }

    public enum FooterEnd { }

    public enum ConfirmationType { Payment, Client }

    /// <summary>Wynik transakcji terminala; wartości jak w eService (mapowanie po wartości).</summary>
    public enum TransactionResult
    {
        Success = 0,
        Failed = 1,
        Unknown = 2,
        Cancelled = 7,
        Approved = Success,
        Declined = Failed,
        Error = Failed,
    }

    /// <summary>Metoda weryfikacji posiadacza karty; kody znakowe jak w eService.</summary>
    public enum AuthorizationMethod
    {
        PIN = 'A',
        Signature = '@',
        NoSignature = '?',
        None = NoSignature,
        SignatureBased = Signature,
    }

    public enum AuthorizationType
    {
        Unknown = '?',
        Online = '1',
        Offline = '3',
        Referral = '4',
        Adyen = 'D',
    }

    /// <summary>Sposób odczytu karty; kody znakowe drukowane na potwierdzeniu.</summary>
    public enum CardReaderType
    {
        Contactless = 'B',
        Contact = 'P',
        Fallback = 'C',
        Unknown = '?',
        Barcode = 'K',
        Chip = Contact,
        Swipe = Fallback,
    }

    public enum TerminalType { Ingenico, Payten, ECR2EService, Adyen, Android }
}
