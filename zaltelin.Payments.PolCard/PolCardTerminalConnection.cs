/*
 * Manages one session with a PolCard payment terminal over TCP, from binding and handshakes
 * through sending transactions, waiting for their results, querying the last payment, closing the
 * day and cancelling. Socket work is delegated to the TCP service, frame contents to the content
 * service, and parsing of terminal replies to the mapper. The instance keeps shared session state:
 * the stored endpoint used for every reconnect, a flag and timestamp that decide between a full
 * and a light hello, the IDs of the last built transaction, and an abort flag. Callers are
 * expected to call InitializeAsync first, then send a transaction and follow it with
 * WaitForTransactionEnd to learn the outcome; the other public methods reconnect on demand from
 * the stored endpoint.
 */
using System;
using System.Net;
using System.Text;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Globalization;
using zaltelin.Payments.Abstractions.Enums;
using zaltelin.Payments.Abstractions.Interfaces;
using zaltelin.Payments.PolCard.Exceptions;
using zaltelin.Payments.PolCard.Services;
using zaltelin.Payments.PolCard.Mappers;
using zaltelin.Payments.PolCard.Models;
using System.Threading;
using zaltelin.Payments.Abstractions.Models;

namespace zaltelin.Payments.PolCard
{
    public class PolCardTerminalConnection : ITerminalConnection, IDisposable
    {
        /// <summary>
        /// Injected collaborators. Only the TCP service has a default; the other three are used
        /// without null checks.
        /// </summary>
        private readonly ITcpCommunicationService tcpCommunicationService;
        private readonly IPolCardMapper mapper;
        private readonly IPolCardTransactionContentService polCardTransactionContentService;
        private readonly ILogger logger;
        /// <summary>
        /// External transaction ID of the last built request, compared by CheckLastPaymentStatus
        /// against what the terminal reports.
        /// </summary>
        private string lastTransactionGuid;
        /// <summary>
        /// Six-digit ECR transaction ID generated for the last built request (e.g. "004821");
        /// CheckLastPaymentStatus compares it numerically with the terminal's reply.
        /// </summary>
        private string lastTransactionId;
        /// <summary>
        /// Optional local incoming port, kept so reconnects in SendInitPackageAsync and
        /// TestConnectionAsync bind the same way InitializeAsync did.
        /// </summary>
        private int? incomingPort;
        /// <summary>
        /// Maximum wait for a hello reply in SendHelloAsync. The constructor rejects zero or
        /// negative values for both timeouts.
        /// </summary>
        private readonly TimeSpan helloResponseTimeout;
        private readonly TimeSpan abortResponseTimeout;

        /// <summary>
        /// Wymagany pełny Hello: True przy pierwszym połączeniu i po błędach sesji, False po udanym pełnym Hello.
        /// </summary>
        private bool requiresFullHello = true;
        private bool isCloseDayRequest = false;
        /// <summary>
        /// UTC time of the last successful full hello; null until one has succeeded.
        /// </summary>
        private DateTime? lastFullHelloUtc;
        /// <summary>
        /// Int rather than bool so Interlocked and Volatile can be used; 1 after CancelSellAsync
        /// sends an abort, 0 when a new transaction is sent or the abort send fails.
        /// </summary>
        private int abortRequested;

        /// <summary>
        /// A full hello is due when a session error flagged it, when none has succeeded yet, or
        /// when 23 hours have passed. Example: full hello at 08:00 UTC, checked at 07:00 UTC the
        /// next day, gives exactly 23 hours, so true.
        /// </summary>
        private bool NeedsFullHello =>
            requiresFullHello
            || lastFullHelloUtc == null
            || DateTime.UtcNow - lastFullHelloUtc.Value >= TimeSpan.FromHours(23);

        #region WŁAŚCIWOŚCI

        /// <summary>
        /// Endpoint stored by InitializeAsync and reused for every later reconnect. Until then
        /// these are null and 0.
        /// </summary>
        public IPAddress TerminalInterface { get; private set; }
        public int TerminalPort { get; private set; }
        public IPAddress LocalInterface { get; private set; }
        public ConnectionState State { get; private set; }
        /// <summary>
        /// Recreated after each successful connect, and cancelled and released by CloseAsync and
        /// Dispose.
        /// </summary>
        private CancellationTokenSource tokenSource;
        private bool _disposed = false;

        #endregion

        #region KONSTRUKTORY

        /// <summary>
        /// Defaults: 5 seconds for hello replies and 10 seconds for aborts. A null TCP service is
        /// replaced by a new TcpCommunicationService in the full constructor.
        /// </summary>
        public PolCardTerminalConnection(IPolCardMapper mapper, IPolCardTransactionContentService polCardTransactionContentService, ILogger logger, ITcpCommunicationService tcpCommunicationService = null)
            : this(mapper, polCardTransactionContentService, logger, tcpCommunicationService, TimeSpan.FromSeconds(5))
        {
        }

        public PolCardTerminalConnection(IPolCardMapper mapper, IPolCardTransactionContentService polCardTransactionContentService, ILogger logger, ITcpCommunicationService tcpCommunicationService, TimeSpan helloResponseTimeout)
            : this(mapper, polCardTransactionContentService, logger, tcpCommunicationService, helloResponseTimeout, TimeSpan.FromSeconds(10))
        {
        }

        /// <summary>
        /// Fields are assigned before validation, but a throw here means the caller never gets the
        /// object.
        /// </summary>
        public PolCardTerminalConnection(IPolCardMapper mapper, IPolCardTransactionContentService polCardTransactionContentService, ILogger logger, ITcpCommunicationService tcpCommunicationService, TimeSpan helloResponseTimeout, TimeSpan abortResponseTimeout)
        {
            this.tcpCommunicationService = tcpCommunicationService ?? new TcpCommunicationService();
            this.mapper = mapper;
            this.polCardTransactionContentService = polCardTransactionContentService;
            this.logger = logger;
            this.helloResponseTimeout = helloResponseTimeout;
            this.abortResponseTimeout = abortResponseTimeout;

            if (abortResponseTimeout <= TimeSpan.Zero)
            {
                throw new ArgumentOutOfRangeException(nameof(abortResponseTimeout));
            }

            if (this.helloResponseTimeout <= TimeSpan.Zero)
            {
                throw new ArgumentOutOfRangeException(nameof(helloResponseTimeout));
            }
        }

        #endregion

        #region METODY PUBLICZNE

        /// <summary>
        /// Inicjalizuje połączenie z terminalem płatniczym PolCard
        /// Powiązanie (TCP) -> Hello (Handshake)
        /// </summary>
        public async Task<bool> InitializeAsync(IPAddress localInterface, IPAddress terminalInterface, int? terminalPort, string cashRegisterNumber = "1", int? inPort = null, IProgress<string> progress = null)
        {
            try
            {
                // Only a Disconnected connection can be initialised. Any exception, including this
                // one, goes through the catch below, which closes the transport and resets State.
                // A repeated call on a live connection therefore ends that connection before
                // rethrowing.
                if (State != ConnectionState.Disconnected)
                    throw new AlreadyInitializedException();

                if (localInterface == null)
                    throw new ArgumentNullException(nameof(localInterface));
                if (terminalInterface == null)
                    throw new ArgumentNullException(nameof(terminalInterface));
                // The port is nullable in the signature but required here; the later
                // GetValueOrDefault and .Value calls rely on this check.
                if (terminalPort == null)
                    throw new ArgumentNullException(nameof(terminalPort));

                // Initialising also blocks a concurrent second InitializeAsync through the state
                // check above.
                State = ConnectionState.Initialising;
                progress?.Report($"Próba powiązania z terminalem działającym na adresie IP {terminalInterface}");
                logger.LogDebug($"Próba powiązania z terminalem działającym na adresie IP {terminalInterface}");

                this.TerminalInterface = terminalInterface;
                this.TerminalPort = terminalPort.GetValueOrDefault();
                this.LocalInterface = localInterface;
                this.incomingPort = inPort;

                // Binding uses the caller's progress reporter; reconnects elsewhere pass none.
                var connected = await tcpCommunicationService.InitializeAsync(terminalInterface, terminalPort.Value, localInterface, inPort, progress);

                if (connected)
                {
                    // Dopiero po powiązaniu TCP rozpoczynamy pełny Hello.
                    connected = await SendHelloAsync(fullHello: true);
                }

                // Connected requires both the TCP bind and a valid full hello reply.
                State = (connected) ? ConnectionState.Connected : ConnectionState.Disconnected;

                if (State == ConnectionState.Connected)
                {
                    progress?.Report($"Pomyślnie powiązano z terminalem działającym na adresie IP {terminalInterface}");
                    logger.LogDebug($"Pomyślnie powiązano z terminalem działającym na adresie IP {terminalInterface}");

                    ResetTokenSource();
                }
                else
                {
                    // On failure the socket is closed so the next attempt starts from a fresh
                    // bind.
                    this.tcpCommunicationService.Close();
                }

                return State == ConnectionState.Connected;
            }
            catch (Exception ex)
            {
                // Unlike SendInitPackageAsync, this path rethrows after cleanup, so callers see
                // the original exception.
                logger.LogError(ex, "Błąd podczas inicjalizacji połączenia");
                this.tcpCommunicationService.Close();
                State = ConnectionState.Disconnected;
                throw;
            }
        }

        /// <summary>
        /// ecr_hello_ext
        /// Odświeża połączenie i weryfikuje stan terminala.
        /// </summary>
        public async Task<bool> SendInitPackageAsync(bool inclusiveAccess = true, IProgress<string> progress = null)
        {
            try
            {
                // Fast path: with an open socket and no full hello due, a light hello through
                // TestConnectionAsync confirms the session. If it fails, TestConnectionAsync has
                // already closed the socket, so the code below reconnects.
                if (tcpCommunicationService.IsConnected && !NeedsFullHello)
                {
                    // Połączenie trwa, ale może być martwe - Hello je weryfikuje
                    if (await TestConnectionAsync())
                    {
                        return true;
                    }
                }

                // The socket state is re-read because the fast path may have closed it.
                bool tcpConnected = tcpCommunicationService.IsConnected;

                if (!tcpConnected)
                {
                    tcpCommunicationService.Close();
                    tcpConnected = await tcpCommunicationService.InitializeAsync(
                        TerminalInterface,
                        TerminalPort,
                        LocalInterface,
                        incomingPort
                    );
                }

                // Evaluated after the fast path, because a failed light hello that returned
                // pos_error or a blocking diagnostic sets requiresFullHello and turns this into a
                // full hello.
                var fullHello = NeedsFullHello;
                bool connected = tcpConnected;

                if (connected)
                {
                    // ecr_hello_ext musi zostać wysłany po ustabilizowaniu połączenia na odpowiednim interfejsie/porcie
                    connected = await SendHelloAsync(fullHello);
                }

                // Second chance: a light hello failed in a way that flagged a full hello, and the
                // socket is still reported open, so a full hello is tried once on the same
                // connection.
                if (!connected && !fullHello && requiresFullHello && tcpCommunicationService.IsConnected)
                {
                    connected = await SendHelloAsync(fullHello: true);
                }

                // Both the bind and a hello must succeed; tcpConnected is included because
                // connected alone starts from it.
                State = (tcpConnected && connected) ? ConnectionState.Connected : ConnectionState.Disconnected;

                if (State == ConnectionState.Connected)
                {
                    progress?.Report($"Pomyślnie połączono z terminalem działającym na adresie IP {TerminalInterface}");
                    logger.LogDebug($"Pomyślnie połączono połączenie z terminalem działającym na adresie IP {TerminalInterface}");

                    // Successful refreshes also replace the token source, which matches
                    // InitializeAsync.
                    ResetTokenSource();
                }
                else
                {
                    this.tcpCommunicationService.Close();
                }

                return State == ConnectionState.Connected;
            }
            catch (Exception ex)
            {
                // Errors are logged and turned into false rather than thrown, so callers such as
                // SendTransactionAsync and CheckLastPaymentStatus only need to check the result.
                logger.LogError(ex, "Błąd podczas inicjalizacji połączenia");
                this.tcpCommunicationService.Close();
                State = ConnectionState.Disconnected;
                return false;
            }
        }

        public async Task<bool> TestConnectionAsync(string serviceId = null)
        {
            // Automatyczna odbudowa powiązania TCP przed sprawdzeniem terminala.
            try
            {
                // Rebinds from the stored endpoint when the socket is down; a failed rebind ends
                // the check without sending a hello.
                if (!tcpCommunicationService.IsConnected)
                {
                    logger.LogDebug("Odtwarzanie połączenia TCP przed sprawdzeniem terminala.");
                    tcpCommunicationService.Close();
                    if (!await tcpCommunicationService.InitializeAsync(TerminalInterface, TerminalPort, LocalInterface, incomingPort))
                    {
                        State = ConnectionState.Disconnected;
                        return false;
                    }
                }

                // The kind of hello follows NeedsFullHello, so this check can also renew an
                // expired 23-hour session.
                var result = await SendHelloAsync(NeedsFullHello);
                if (!result)
                {
                    // A failed hello closes the socket, which is what lets SendInitPackageAsync
                    // detect it and reconnect.
                    tcpCommunicationService.Close();
                    State = ConnectionState.Disconnected;
                }
                else
                {
                    State = ConnectionState.Connected;
                }
                return result;
            }
            catch (Exception ex)
            {
                logger.LogError("Błąd podczas odświeżania połączenia z terminalem " + ex.Message);
                tcpCommunicationService.Close();
                State = ConnectionState.Disconnected;
                return false;
            }
        }

        /// <summary>
        /// Sends a full hello or a light test frame and validates the reply. Only a valid full
        /// hello updates lastFullHelloUtc and clears requiresFullHello.
        /// </summary>
        private async Task<bool> SendHelloAsync(bool fullHello)
        {
            var request = fullHello
                ? polCardTransactionContentService.InitSession()
                : polCardTransactionContentService.GetTestConnection();

            // The send starts before the timer, and the two are raced below.
            var responseTask = tcpCommunicationService.SendDataAsync(polCardTransactionContentService.PrepareMessage(request), logger);
            using (var timeoutCancellation = new CancellationTokenSource())
            {
                var timeoutTask = Task.Delay(helloResponseTimeout, timeoutCancellation.Token);
                // On timeout the socket is closed and false is returned while the send task may
                // still be running.
                if (await Task.WhenAny(responseTask, timeoutTask) != responseTask)
                {
                    this.tcpCommunicationService.Close();
                    State = ConnectionState.Disconnected;
                    // Reading Exception marks a later fault of the abandoned send as observed, so
                    // it is not reported as an unobserved task exception.
                    responseTask.ContinueWith(
                        task =>
                        {
                            var _ = task.Exception;
                        },
                        CancellationToken.None,
                        TaskContinuationOptions.OnlyOnFaulted,
                        TaskScheduler.Default);
                    logger.LogWarning("Terminal nie odpowiedział na ecr_hello_ext w wymaganym czasie.");
                    return false;
                }

                // Stops the pending delay once the reply has won the race.
                timeoutCancellation.Cancel();
            }

            // The task is already complete here, so this await only unwraps its result.
            var response = (await responseTask)?.Split('|');

            // A valid reply splits as "|2840100|state|..." with at least 4 fields and an empty
            // first element, which means the frame begins with '|'. Anything else fails the hello.
            if (response == null || response.Length < 4 || response[0] != string.Empty || response[1] != "2840100")
            {
                // A pos_error reply (2830010) additionally forces the next hello to be a full one.
                if (response != null && response.Length > 1 && response[1] == "2830010")
                {
                    requiresFullHello = true;
                }

                return false;
            }

            var diagnosticState = response[2];
            // Diagnostic states 0, 2 and 3 are accepted; any other value fails the hello and
            // forces a full one next time.
            if (diagnosticState != "0" && diagnosticState != "2" && diagnosticState != "3")
            {
                requiresFullHello = true;
                logger.LogWarning($"Terminal zgłosił blokujący lub nieznany status diagnostyczny: {diagnosticState}.");
                return false;
            }

            // States 2 and 3 succeed but are logged as warnings.
            if (diagnosticState != "0")
            {
                logger.LogWarning($"Terminal zgłosił ostrzeżenie diagnostyczne: {diagnosticState}.");
            }

            if (fullHello)
            {
                lastFullHelloUtc = DateTime.UtcNow;
                requiresFullHello = false;
            }

            return true;
        }

        /// <summary>
        /// Sends an abort without waiting for a reply; the terminal's outcome arrives in
        /// WaitForTransactionEnd. The result reports only whether the send worked.
        /// </summary>
        public async Task<bool> CancelSellAsync(string serviceId = null)
        {
            try
            {
                var rawMessage = polCardTransactionContentService.GetAbortTransactionRequest();
                byte[] request = polCardTransactionContentService.PrepareMessage(rawMessage);

                // Set before sending, so a result read concurrently by WaitForTransactionEnd
                // already sees the abort. It is reset if the send fails or throws.
                Interlocked.Exchange(ref abortRequested, 1);
                if (!await tcpCommunicationService.SendOnlyAsync(request, logger))
                {
                    Interlocked.Exchange(ref abortRequested, 0);
                    return false;
                }

                logger.LogInfo("Wysłano żądanie anulowania transakcji (Abort 99)");

                return true;
            }
            catch (Exception ex)
            {
                Interlocked.Exchange(ref abortRequested, 0);
                logger.LogError("Błąd podczas anulowania transakcji: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Refreshes the session, asks for the last transaction and checks it against the IDs
        /// recorded by the last BuildExtendedTransactionRequest. Failures return an empty
        /// PolCardTerminalData rather than throwing.
        /// </summary>
        public async Task<ITerminalData> CheckLastPaymentStatus(string requestServiceId = null, bool isFiscalServerUsed = false, IProgress<string> progress = null)
        {
            try
            {
                if (!await SendInitPackageAsync(inclusiveAccess: true))
                {
                    return new PolCardTerminalData();
                }

                var rawMessage = polCardTransactionContentService.GetLastPaymentStatusRequest();
                byte[] request = polCardTransactionContentService.PrepareMessage(rawMessage);

                var responseMessage = await tcpCommunicationService.SendDataAsync(request, logger);

                logger.LogInfo("Wysłano żądanie pobrania statusu ostatniej transakcji");

                if (string.IsNullOrWhiteSpace(responseMessage))
                {
                    return new PolCardTerminalData();
                }

                var terminalData = mapper.MapToTerminalData(responseMessage);

                // Code 9000 (no last transaction available) is returned as mapped, before the ID
                // checks.
                if (terminalData.ResultCode == "9000")
                {
                    logger.LogInfo("Terminal nie ma dostępnej ostatniej transakcji (kod 9000).");
                    return terminalData;
                }

                // The ID checks run only if this instance has built a transaction request;
                // otherwise the terminal's data is returned unchecked.
                if (!string.IsNullOrWhiteSpace(lastTransactionId))
                {
                    if (string.IsNullOrWhiteSpace(terminalData.EcrTransactionId))
                    {
                        logger.LogWarning($"Terminal nie zwrócił ECR Transaction ID (1C06) dla ostatniej transakcji {lastTransactionId}.");
                        terminalData.IsSuccess = false;
                        terminalData.ResultCode = "MISSING_ECR_TRANSACTION_ID";
                        return terminalData;
                    }

                    // NumberStyles.None accepts only digits, which is why both values are trimmed;
                    // leading zeros do not matter, so "004821" matches "4821". A value that does
                    // not parse is treated as a mismatch.
                    if (!int.TryParse(lastTransactionId.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out var expectedTransactionId)
                        || !int.TryParse(terminalData.EcrTransactionId.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out var actualTransactionId)
                        || expectedTransactionId != actualTransactionId)
                    {
                        logger.LogError($"Terminal zwrócił status innej transakcji. Oczekiwano ECR Transaction ID {lastTransactionId}, otrzymano {terminalData.EcrTransactionId}.");
                        terminalData.IsSuccess = false;
                        terminalData.ResultCode = "ECR_TRANSACTION_ID_MISMATCH";
                        return terminalData;
                    }
                }

                // The external ID is compared only when both sides have one, ignoring surrounding
                // spaces and letter case.
                if (!string.IsNullOrWhiteSpace(lastTransactionGuid) &&
                    !string.IsNullOrWhiteSpace(terminalData.ExternalTransactionId) &&
                    !string.Equals(lastTransactionGuid.Trim(), terminalData.ExternalTransactionId.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    logger.LogError($"Terminal zwrócił inny External Transaction ID. Oczekiwano {lastTransactionGuid}, otrzymano {terminalData.ExternalTransactionId}.");
                    terminalData.IsSuccess = false;
                    terminalData.ResultCode = "EXTERNAL_TRANSACTION_ID_MISMATCH";
                    return terminalData;
                }

                return terminalData;
            }
            catch (Exception ex)
            {
                logger.LogError("Błąd podczas pobierania statusu ostatniej transakcji: " + ex.Message);
                return new PolCardTerminalData();
            }
        }

        /// <summary>
        /// The finally block disposes the tokens and sets Disconnected even when closing the socket
        /// throws.
        /// </summary>
        public async Task CloseAsync(string serviceId = null, IProgress<string> progress = null)
        {
            try
            {
                tcpCommunicationService.Close();

                progress?.Report("Pomyślnie rozłączono z terminalem");
                logger.LogDebug("Pomyślnie rozłączono z terminalem");
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Błąd podczas inicjalizacji rozłączenia się z terminalem");
            }
            finally
            {
                this.tokenSource?.Cancel();
                this.tokenSource?.Dispose();
                this.tokenSource = null;
                State = ConnectionState.Disconnected;
            }
        }

        public Task<bool> ReconciliationAsync()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Sends type "20" with transactionId as the external ID. Unlike SendTransactionAsync, it
        /// does not refresh the session before sending.
        /// </summary>
        public Task<bool> Refund(decimal value, string currency = "PLN", string requestServiceId = null, string transactionId = null, bool isFiscalServerUsed = false, string posData = null)
        {
            var rawMessage = BuildExtendedTransactionRequest(polCardType: "20", value: value, transactionGuid: transactionId, operatorCode: null);
            return SendExtendedTransactionAsync(
                rawMessage,
                successLogMessage: "Zwrot zainicjowany pomyślnie.",
                errorLogMessage: "Brak odpowiedzi od terminala po wysłaniu żądania zwrotu.");
        }

        /// <summary>
        /// Sends the close-day request on the current socket without a session refresh. Success
        /// means only that the reply text contains 2880300 anywhere; a null reply or an exception
        /// gives IsSuccess false.
        /// </summary>
        public async Task<IDailyReport> RetrieveDaylyReport(string serviceId = null)
        {
            isCloseDayRequest = true;
            try
            {
                var rawMessage = polCardTransactionContentService.GetCloseDayRequest();

                byte[] request = polCardTransactionContentService.PrepareMessage(rawMessage);

                var responseMessage = await tcpCommunicationService.SendDataAsync(request, logger);

                if (responseMessage?.Contains("2880300") != true)
                {
                    return new DailyReport() { IsSuccess = false };
                }

                return new DailyReport() { IsSuccess = true };
            }
            catch (Exception ex)
            {
                logger.LogError("Błąd podczas wysyłania żądania zamknięcia dnia: " + ex.Message);
                return new DailyReport() { IsSuccess = false };
            }
        }

        /// <summary>
        /// True means only that the request was sent and the terminal answered; the payment outcome
        /// must be read with WaitForTransactionEnd.
        /// </summary>
        public async Task<bool> SendTransactionAsync(enumTransactionType type, decimal value, string transactionId = null, int? operatorCode = null, string paymentTitle = null, int? STANNumber = null, string posData = null, string requestServiceId = null, bool isBlikPayment = false, bool isFiscalServerUsed = false)
        {
            // Ponowna inicjalizacja sesji, gdy połączenie zostało zerwane lub wymagany jest pełny Hello
            if (State != ConnectionState.Connected || !tcpCommunicationService.IsConnected || NeedsFullHello)
            {
                // A failed refresh aborts before an ID is generated, so lastTransactionId still
                // refers to the previous request.
                if (!await SendInitPackageAsync(inclusiveAccess: true))
                {
                    return false;
                }
            }

            var cardTerminalCode = MapToPolCardType(type);

            var rawMessage = BuildExtendedTransactionRequest(
                polCardType: cardTerminalCode,
                value: value,
                transactionGuid: transactionId,
                operatorCode: operatorCode?.ToString());

            // Używamy uogólnionej metody wysyłającej do obsługi bankowej wymiany danych
            return await SendExtendedTransactionAsync(
                rawMessage,
                successLogMessage: $"Transakcja {type} zainicjowana pomyślnie.",
                errorLogMessage: "Brak odpowiedzi od terminala po wysłaniu żądania transakcji.");
        }

        /// <summary>
        /// Reads terminal frames until a final result, an error, the overall timeout or
        /// cancellation. One stop task covers the whole wait, so intermediate frames never extend
        /// the timeout.
        /// </summary>
        public async Task<TransactionWaitStatus> WaitForTransactionEnd(TimeSpan timeout, IProgress<TransactionIntermediateStatusMessage> progress = null, CancellationToken cancellationToken = default)
        {
            var stopTask = Task.Delay(timeout, cancellationToken);
            // Collects field 6 of each part of a multipart result; it is shared by the 2810000 and
            // 2880300 branches within one call.
            var multiPartBuffer = new StringBuilder();

            try
            {
                while (true)
                {
                    // Each loop iteration starts a new receive, which then races the same stop
                    // task.
                    var receiveTask = tcpCommunicationService.ReceiveMessage(logger);

                    // Once the stop task has finished, WhenAny is skipped and the timeout path is
                    // taken directly.
                    Task winner = stopTask.IsCompleted ? stopTask : await Task.WhenAny(receiveTask, stopTask);

                    if (winner != receiveTask)
                    {
                        tcpCommunicationService.Close(); 
                        State = ConnectionState.Disconnected;

                        // Cancellation and timeout both complete the stop task; the token's state
                        // tells them apart.
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return new TransactionWaitStatus
                            {
                                Canceled = true,
                                Message = "Anulowano przez użytkownika"
                            };
                        }

                        return new TransactionWaitStatus
                        {
                            Message = "Przekroczono czas oczekiwania (Timeout)",
                            TransactionCompleted = false,
                            TransactionCompletedCorectly = false
                        };
                    }

                    var response = await receiveTask;

                    // An empty or null read is treated as a dropped connection and reported as
                    // completed but not correct.
                    if (string.IsNullOrEmpty(response))
                    {
                        tcpCommunicationService.Close();
                        State = ConnectionState.Disconnected;
                        return new TransactionWaitStatus
                        {
                            Message = "Połączenie z terminalem zostało przerwane",
                            TransactionCompleted = true,
                            TransactionCompletedCorectly = false
                        };
                    }

                    // The message code is expected in field 1, as in hello replies; fewer than 2
                    // fields ends the wait as an invalid reply.
                    var parts = response.Split('|');
                    if (parts.Length < 2)
                    {
                        tcpCommunicationService.Close();
                        State = ConnectionState.Disconnected;
                        return new TransactionWaitStatus
                        {
                            Message = "Otrzymano nieprawidłową odpowiedź terminala",
                            TransactionCompleted = true,
                            TransactionCompletedCorectly = false
                        };
                    }

                    string opId = parts[1];

                    // --- SUSPEND / WAIT ---
                    if (opId == "2820010")
                    {
                        progress?.Report(mapper.MapDisplayMessage(response));
                        continue;
                    }
                    // --- EXTENSION WAIT --- (moduł zewnętrzny wydłużył przetwarzanie)
                    else if (opId == "2830110")
                    {
                        // Nie używamy tokenSource.Cancel(), aby nie uciąć obecnie trwającego 'receiveTask'
                        logger.LogDebug("Otrzymano ExtensionWait - oczekiwanie trwa w ramach pierwotnego timeoutu.");
                        continue;
                    }
                    // --- RESULT (Sukces/Porażka) ---
                    else if (opId == "2810000")
                    {
                        // Field 2 is the part sequence, and "000" marks the last part. Example:
                        // part "001" with chunk A, then "000" with chunk B, gives a buffer "AB"
                        // that is longer than B, so the TLV block is parsed. A single-part result
                        // skips ParseTlvBlock.
                        string seq = parts[2];
                        string chunk = parts.Length > 6 ? parts[6] : "";
                        multiPartBuffer.Append(chunk);

                        if (seq == "000")
                        {
                            var terminalData = mapper.MapToTerminalData(response);
                            if (multiPartBuffer.Length > chunk.Length)
                            {
                                mapper.ParseTlvBlock(multiPartBuffer.ToString(), terminalData);
                            }

                            return new TransactionWaitStatus
                            {
                                TransactionCompleted = true,
                                TransactionCompletedCorectly = terminalData.IsSuccess,
                                Canceled = !terminalData.IsSuccess && Volatile.Read(ref abortRequested) != 0,
                                Message = terminalData.IsSuccess ? "Zatwierdzona" : $"Odrzucona (Kod: {terminalData.ResultCode})",
                                RawData = terminalData
                            };
                        }
                        else
                        {
                            // Non-final parts keep waiting under the same overall timeout.
                            logger.LogDebug($"Odebrano część {seq} wiadomości 2810000. Czekam na resztę...");
                            continue;
                        }
                    }
                    // --- CLOSE DAY (Raport Banku) ---
                    else if (opId == "2880300")
                    {
                        // Non-final close-day parts fall out of this branch and the loop reads the
                        // next frame. The final part reports success without using the collected
                        // chunks.
                        string sequenceNumber = parts[2];
                        string dataChunk = parts.Length > 6 ? parts[6] : "";
                        multiPartBuffer.Append(dataChunk);

                        if (sequenceNumber == "000")
                        {
                            return new TransactionWaitStatus
                            {
                                TransactionCompleted = true,
                                TransactionCompletedCorectly = true,
                                Message = "Zamknięcie dnia zakończone pomyślnie",
                                RawData = new PolCardTerminalData { RawResponse = "ZAMKNIĘCIE OK" }
                            };
                        }
                    }
                    // --- FAILURE(BŁĄD CYKLU) ---
                    else if (opId == "2830010")
                    {
                        // pos_error bez żądania anulowania wymaga ponownego pełnego Hello.
                        if (Volatile.Read(ref abortRequested) != 0)
                        {
                            return new TransactionWaitStatus
                            {
                                Canceled = true,
                                TransactionCompleted = true,
                                TransactionCompletedCorectly = false,
                                Message = "Terminal zakończył transakcję po żądaniu anulowania",
                                RawData = new PolCardTerminalData { RawResponse = response }
                            };
                        }

                        // Without an abort, the next connect must use a full hello. State becomes
                        // Disconnected, but the socket is not closed here.
                        requiresFullHello = true;
                        this.State = ConnectionState.Disconnected;
                        return new TransactionWaitStatus
                        {
                            Message = "Błąd krytyczny terminala",
                            TransactionCompleted = true,
                            TransactionCompletedCorectly = false
                        };
                    }
                    else
                    {
                        // Unrecognised codes are ignored and the wait continues.
                        continue;
                    }
                    }
            }
            catch (Exception ex)
            {
                // Any exception, such as a short result frame missing field 2, closes the socket
                // and reports a completed, failed transaction.
                logger.LogError("Wyjątek w pętli oczekiwania PolCard: " + ex.Message);
                this.tcpCommunicationService.Close();
                State = ConnectionState.Disconnected;
                return new TransactionWaitStatus { Message = "Błąd komunikacji: " + ex.Message, TransactionCompleted = true, TransactionCompletedCorectly = false };
            }
        }

        #endregion

        #region METODY PROŚCIK

        /// <summary>
        /// Records the caller's external ID and a new random ID from 000001 to 999999; "D6" pads,
        /// so 4821 becomes "004821". Both overwrite the previous values before anything is sent.
        /// </summary>
        private string BuildExtendedTransactionRequest(string polCardType, decimal value, string transactionGuid = null, string operatorCode = null)
        {
            lastTransactionGuid = transactionGuid;
            Random random = new Random();
            lastTransactionId = random.Next(1, 1000000).ToString("D6");
            return polCardTransactionContentService.GetPaymentRequest(polCardType, value, lastTransactionId, operatorCode, transactionGuid);
        }

        /// <summary>
        /// Cancels and releases any previous source before creating a new one, so only one is held
        /// at a time.
        /// </summary>
        private void ResetTokenSource()
        {
            tokenSource?.Cancel();
            tokenSource?.Dispose();
            tokenSource = new CancellationTokenSource();
        }

        /// <summary>
        /// Uogólniona metoda wymiany ramek (Transakcje, Zwroty)
        /// </summary>
        private async Task<bool> SendExtendedTransactionAsync(string rawMessage, string successLogMessage, string errorLogMessage)
        {
            isCloseDayRequest = false;

            // Clears a leftover abort so WaitForTransactionEnd does not mark this new transaction
            // as cancelled.
            Interlocked.Exchange(ref abortRequested, 0);

            byte[] request = polCardTransactionContentService.PrepareMessage(rawMessage);
            var responseMessage = await tcpCommunicationService.SendDataAsync(request, logger);
            var response = responseMessage?.Split('|');
            // pos_error is checked before the null check and forces a full hello on the next
            // connect.
            if (response != null && response.Length > 1 && response[1] == "2830010")
            {
                requiresFullHello = true;
                State = ConnectionState.Disconnected;
                logger.LogError("Terminal wymaga ponownej inicjalizacji sesji po pos_error.");
                return false;
            }

            if (responseMessage == null)
            {
                logger.LogError(errorLogMessage);
                return false;
            }

            // Any non-null reply other than pos_error counts as success; its content is not
            // checked.
            logger.LogInfo(successLogMessage);
            return true;
        }

        /// <summary>
        /// Return and Refund share type "20"; any unlisted value falls back to payment "00".
        /// </summary>
        private string MapToPolCardType(enumTransactionType type)
        {
            switch (type)
            {
                case enumTransactionType.Payment: return "00";         // Zapłata
                case enumTransactionType.Return:
                case enumTransactionType.Refund: return "20";          // Zwrot
                case enumTransactionType.PreAuth: return "V";         // Autoryzacja wstępna
                case enumTransactionType.WithdrawCash: return "1S";    // Wypłata gotówki
                case enumTransactionType.Deposit: return "1T";
                default: return "00";     // Zapłata
            }
        }

        #region DISPOSE

        /// <summary>
        /// The finalizer passes false, so only State and the disposed flag change; managed objects
        /// are not touched.
        /// </summary>
        ~PolCardTerminalConnection()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Standard dispose pattern: the _disposed flag makes repeated calls no-ops, and the TCP
        /// service is disposed only if it implements IDisposable.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            if (disposing)
            {
                this.tcpCommunicationService.Close();
                (this.tcpCommunicationService as IDisposable)?.Dispose();

                if (tokenSource != null)
                {
                    // The token source is disposed without Cancel, unlike CloseAsync.
                    tokenSource.Dispose();
                    tokenSource = null;
                }
            }

            State = ConnectionState.Disconnected;
            _disposed = true;
        }

        #endregion

        #endregion
    }
}
