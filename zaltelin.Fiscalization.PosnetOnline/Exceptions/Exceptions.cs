/*
 * Posnet driver exceptions. One wraps a port clash with its cause, one is a read timeout with a
 * fixed message, and one is a print error whose message is the FiscalizationError description
 * while the error and the raw printer response stay available.
 */
using zaltelin.Fiscalization.PosnetOnline.Models;

namespace zaltelin.Fiscalization.PosnetOnline.Exceptions
{
    public class PortAlreadyInUseException(string message, Exception innerException) : Exception(message, innerException)
    {
    }

    public class ReadTimeoutException() : Exception("Przekroczono czas oczekiwania na odpowiedź drukarki")
    {
    }

    /// <summary>Drukarka zwróciła błąd w trakcie wydruku dokumentu.</summary>
    public class FiscalizationServicePrintReceiptErrorException(FiscalizationError error, string response) : Exception(error.Description)
    {
        public FiscalizationError Error { get; } = error;
        public string Response { get; } = response;
    }
}
