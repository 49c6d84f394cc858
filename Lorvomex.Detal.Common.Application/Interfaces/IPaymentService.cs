using Lorvomex.Detal.Common.Application.Models;

namespace Lorvomex.Detal.Common.Application.Interfaces;
/// <summary>
/// Five distinct values, Failed=0 to Declined=4. Every other name is an alias, so a switch cannot
/// use both an alias and its base as case labels.
/// </summary>
public enum PaymentFailedType { Failed, Canceled, Timeout, Busy, Declined,
    Unsucceded = Failed, NotCompleted = Failed, TerminalError = Failed,
    Cancel = Canceled, Cancelled = Canceled, CanceledByUser = Canceled, CancelledByTerminal = Canceled,
    Timeouted = Timeout, TimedOutOnTerminal = Timeout,
    TerminalBusy = Busy, TerminalIsBusy = Busy, DeviceBusy = Busy,
    DeclinedByTerminal = Declined, PaymentDeclined = Declined }
/// <summary>
/// Ogólny interfejs serwisu terminala płatniczego — wywoływany niezależnie
/// od wykorzystywanego producenta terminala
/// </summary>
public interface IPaymentService
{
    /// <summary>
    /// Raised when the link to the terminal changes state, independent of payment operations.
    /// </summary>
    public event StateChanged OnConnectionStateChanged;
    bool IsInitialized { get; }
    bool IsConnected { get; }
    /// <summary>
    /// Czy terminal, na którym pracuje akutalnie kasa posiada wbudowaną drukarkę potwierdzeń. 
    /// <br/>Wartość tej property będzie <b>puste</b> jeżeli IPaynentService nie został zainicjalizowany 
    /// </summary>
    bool? IsTerminalWithPrinter { get; }
    /// <summary>
    /// Zwraca model terminala, z którym aplikacja jest połączona.
    /// </summary>
    public POSSettingsModel.TerminalModelType TerminalModel { get; }
    /// <summary>
    /// Próbuje dokonać połączenia z terminalem niezależnie od wybranego producenta terminala.
    /// </summary>
    Task InitializeAsync();
    /// <summary>
    /// Rozpoczęcie procesu przyjęcia płatności kartą.
    /// </summary>
    /// <param name="cancellationToken">Token pozwalający na przerwanie procesu przyjęcia płatności z poziomu aplikacji. 
    /// Uwaga: nie każdy terminal będzie brał pod uwagę polecenie przerwania. 
    /// </param>    
    /// <param name="msg">Obiekt typu <see cref="PaymentStatusMessage"/> zgłaszany w przypadku
    /// wystąpienia statusów na terminalu w trakcie operacji transakcji </param>
    /// <returns>Wynik otrzymrany z terminala.</returns>
    Task<PaymentResult> SendCardPaymentAsync(decimal ValueGross, bool isBlikPayment = false, CancellationToken cancellationToken = default, IProgress<PaymentStatusMessage>? msg = null);
    /// <summary>
    /// The parameter order differs from SendCardPaymentAsync: progress comes before the token. Pass
    /// these by name to avoid mixing them up.
    /// </summary>
    Task<PaymentResult> SendCardRefundAsync(decimal ValueGross, IProgress<PaymentStatusMessage>? msg = null, CancellationToken cancellationToken = default);
    /// <summary>
    /// Same order as SendCardPaymentAsync: token first, then progress.
    /// </summary>
    Task<DailyReportResult> RetrieveTerminalDailyReportData(CancellationToken cancellationToken = default, IProgress<PaymentStatusMessage>? msg = null);
    /// <summary>
    /// Sprawdza status ostatniej operacji płatniczej
    /// </summary>
    /// <param name="msg"> Obiekt zgłaszający komunikaty tekstowe w przypadku
    /// wystąpienia statusów na terminalu w trakcie operacji transakcji </param>
    /// <returns>W przypadku ewentualnego stwierdzenia iż poprzednia transakcja zakończyła się sukcesem zwracana jest odpowiedz z terminala</returns>
    Task<PaymentResult> CheckLastPaymentStatus(IProgress<string>? msg = null);
    /// <summary>
    /// Tells whether terminal settings are present, separate from whether a connection is up.
    /// </summary>
    Task<bool> CheckIsConfigured();

    /// <summary>
    /// The result tells whether the cancel was accepted. The pending payment task still completes
    /// with its own result.
    /// </summary>
    Task<bool> CancelTransactionAsync();
    /// <summary>
    /// Rozłącza połączenie z terminalem i zamyka sesję z nim skojarzoną
    /// </summary>
    Task Disconect();
}
