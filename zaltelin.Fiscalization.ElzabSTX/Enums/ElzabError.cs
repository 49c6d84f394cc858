/*
 * Error codes of the Elzab STX driver. Each enum value equals its numeric code and carries a
 * Polish Description attribute that can be read through System.ComponentModel reflection.
 */
using System.ComponentModel;

namespace zaltelin.Fiscalization.ElzabSTX.Enums
{
    /// <summary>Kody błędów w polu błędu odpowiedzi STX (po FS) oraz błędy stwierdzone przez sterownik.</summary>
    public enum ElzabError
    {
        [Description("Nieznany rozkaz")] UnknownCommand = 1,
        [Description("Błędna suma kontrolna")] WrongChecksum = 2,
        [Description("Błędna liczba pól")] WrongFieldCount = 3,
        [Description("Błędna wartość pola")] WrongFieldValue = 4,
        [Description("Brak papieru")] PaperOut = 5,
        [Description("Otwarta pokrywa drukarki")] CoverOpen = 6,
        [Description("Transakcja nie została rozpoczęta")] NoTransaction = 7,
        [Description("Nieznana stawka PTU")] UnknownVatRate = 9,
        [Description("Przekroczony zakres totalizerów")] TotalizerOverflow = 10,
        /// <summary>
        /// Same number and text as PosnetOnlineErrors.TransactionInProgress, so both drivers report
        /// an open transaction under code 2038.
        /// </summary>
        [Description("Drukarka w trakcie wykonywania operacji (otwarta transakcja)")] TransactionInProgress = 2038,
        [Description("Nieprawidłowa ramka odpowiedzi")] UnknownFrame = 9998,
        [Description("Brak odpowiedzi drukarki")] NoResponse = 9999,
    }
}
