/*
 * Maps Posnet error codes to FiscalizationError objects that expose a number, a code name and a
 * readable description. Create is the only way to build one, since the constructor is private. It
 * takes the enum's Description text, falls back to a generic message with the number, and can
 * prefix the stage of the operation.
 */
using System.ComponentModel;
using zaltelin.Fiscalization.Abstractions.Interfaces;
using zaltelin.Fiscalization.PosnetOnline.Extensions;

namespace zaltelin.Fiscalization.PosnetOnline.Models
{
    /// <summary>Kody błędów zwracane przez drukarkę Posnet (ramka ERR oraz błędy rozkazów ?nnnn).</summary>
    public enum PosnetOnlineErrors
    {
        [Description("Nierozpoznana komenda")] UnknownCommand = 1,
        [Description("Brak obowiązkowego pola")] MissingField = 2,
        [Description("Błąd konwersji pola")] FieldConversion = 3,
        [Description("Błędny token")] WrongToken = 4,
        [Description("Zła suma kontrolna")] WrongChecksum = 5,
        [Description("Puste pole (kolejny tabulator)")] EmptyField = 6,
        [Description("Niewłaściwa długość nazwy rozkazu")] CommandNameLength = 7,
        [Description("Niewłaściwa długość tokena")] TokenLength = 8,
        [Description("Niewłaściwa długość sumy kontrolnej")] ChecksumLength = 9,
        [Description("Niewłaściwa długość pola danych")] FieldLength = 10,
        [Description("Zapełniony bufor odbiorczy")] ReceiveBufferFull = 11,
        [Description("Nie można natychmiast wykonać rozkazu")] CannotExecuteNow = 12,
        [Description("Nie znaleziono rozkazu o podanym tokenie")] TokenNotFound = 13,
        [Description("Zapełniona kolejka wejściowa")] InputQueueFull = 14,
        [Description("Błąd budowy ramki")] FrameError = 15,
        [Description("Drukarka w trakcie wykonywania operacji (otwarta transakcja)")] TransactionInProgress = 2038,
    }

    public sealed class FiscalizationError : IFiscalizationError
    {
        private FiscalizationError(int number, string code, string description)
        {
            Number = number;
            Code = code;
            Description = description;
        }

        public int Number { get; }
        public string Code { get; }
        public string Description { get; }

        /// <param name="ownErrorMessage">Etap operacji, na którym wystąpił błąd (dopisywany do opisu).</param>
        public static FiscalizationError Create(PosnetOnlineErrors error, string ownErrorMessage = null)
        {
            // An empty or null result switches to the generic text, for example "Błąd drukarki
            // 1234" for code 1234.
            var description = error.GetDescription();
            if (string.IsNullOrEmpty(description))
            {
                description = $"Błąd drukarki {(int)error}";
            }
            // Number and Code come from the enum itself: WrongChecksum gives 5 and
            // "WrongChecksum". Only a null ownErrorMessage skips the prefix, so an empty string
            // still puts ": " before the description.
            return new FiscalizationError((int)error, error.ToString(), ownErrorMessage == null ? description : $"{ownErrorMessage}: {description}");
        }
    }
}
