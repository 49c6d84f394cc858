using zaltelin.Fiscalization.Abstractions.Enums;

namespace Lorvomex.Detal.Common.Application.Models;

/// <summary>Ustawienia terminala płatniczego stanowiska</summary>
public class POSSettingsModel
{
    /// <summary>Model (protokół) terminala; jedna pisownia, pozostałe nazwy to aliasy tych samych wartości</summary>
    public enum TerminalModelType
    {
        /// <summary>
        /// Numbers are explicit and must stay as they are. The names after SatelP25 are aliases of
        /// existing values, not new terminal types.
        /// </summary>
        None = 0,
        PeP = 1,
        EService = 2,
        PolCard = 3,
        Adyen = 4,
        Ingenico = 5,
        Ingenico5000 = 6,
        Ingenico7600 = 7,
        Verifone = 8,
        Montis = 9,
        Castles = 10,
        Castles_EasyLink = 11,
        Avio35 = 12,
        Paymentworld = 13,
        SatelP21 = 14,
        SatelP25 = 15,

        Unknown = None,
        Pep = PeP,
        Eft30Pol = PeP,
        Eservice = EService,
        CubeEService = EService,
        PolCardUdp = PolCard,
    }

    /// <summary>
    /// Nullable, so "not set" (null) stays distinct from an explicit None.
    /// </summary>
    public TerminalModelType? Protocol { get; set; }
    public string? TerminalID { get; set; }
    public string? LocalInterfaceId { get; set; }
    public string? TerminalIp { get; set; }
    /// <summary>
    /// Plain ints, so an unset port or timeout reads as 0.
    /// </summary>
    public int TerminalPort { get; set; }
    public int Timeout { get; set; }
    public string? TerminalName { get; set; }
    public string? TerminalKeyName { get; set; }
    public string? TerminalKeyPassword { get; set; }
    public int TerminalKeyVersion { get; set; }
    public bool IsTerminalWithPrinter { get; set; }
}

/// <summary>Ustawienia wagi</summary>
public class ScaleSettingsModel
{
    public enum ScaleModelType
    {
        /// <summary>
        /// Brak=0 is what an unset model reads as.
        /// </summary>
        Brak = 0,
        Fawag_2048P = 1,
        Elzab_SD = 2,
        Fake = 3,

        Fawag = Fawag_2048P,
        ElzabPrima2 = Elzab_SD,
    }

    public ScaleModelType Model { get; set; }
    public string? Port { get; set; }
    /// <summary>
    /// Nullable so the scale driver can tell an unset value from a chosen one.
    /// </summary>
    public int? BaudRate { get; set; }
    public int? ConnectionParameters { get; set; }
}

/// <summary>Ustawienia drukarki fiskalnej</summary>
public class FiscalPrinterSettingsModel
{
    public string? PrinterIP { get; set; }
    public int PrinterPort { get; set; }
    public string? LocalInterfaceId { get; set; }
    public PageCoding PageCoding { get; set; }
    /// <summary>
    /// Protocol is a value-type enum, so an unset printer reads as Posnet (0).
    /// </summary>
    public Protocol Protocol { get; set; }
}

/// <summary>Ustawienia drukarki etykiet</summary>
public class LabelPrinterSettingsModel
{
    public string? PrinterIP { get; set; }
    public int? PrinterDpi { get; set; }
}

/// <summary>
/// Extra payment method offered at checkout, referenced by Id in payments.
/// </summary>
public record AdditionalPaymentMethod(int Id, string? Name);
