/*
 * Novitus error codes. Each enum value equals its numeric code and carries a Polish Description
 * attribute.
 */
using System.ComponentModel;

namespace zaltelin.Fiscalization.NovitusOnline.Enums;

/// <summary>Kody błędów zwracane przez drukarkę Novitus w odpowiedzi "kod#Z...".</summary>
public enum NovitusError
{
    [Description("Nie zainicjowany zegar RTC")] RtcNotInitialized = 1,
    [Description("Nieprawidłowy bajt kontrolny")] WrongChecksum = 2,
    [Description("Nieprawidłowa ilość parametrów")] WrongParameterCount = 3,
    [Description("Nieprawidłowy parametr")] WrongParameter = 4,
    [Description("Błąd operacji z zegarem RTC")] RtcError = 5,
    [Description("Błąd operacji z modułem fiskalnym")] FiscalModuleError = 6,
    [Description("Nieprawidłowa data")] WrongDate = 7,
    [Description("Błąd operacji - niezerowe totalizery")] NonZeroTotals = 8,
    [Description("Błąd operacji wejścia/wyjścia")] IoError = 9,
    [Description("Przekroczony zakres danych")] DataOutOfRange = 10,
    [Description("Nieprawidłowa ilość stawek PTU")] WrongVatRateCount = 11,
    [Description("Nieprawidłowy nagłówek")] WrongHeader = 12,
    /// <summary>
    /// Lies far outside the codes 1 to 12 listed above, so a missing or unreadable status cannot be
    /// mistaken for any of them.
    /// </summary>
    [Description("Brak odpowiedzi lub nieprawidłowy status drukarki")] NoStatus = 9999,
}
