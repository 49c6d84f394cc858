/*
 * Drives a payment terminal over the Adyen local Terminal API. InitializeAsync builds the endpoint
 * config, encryption credentials, HTTP client and TerminalApiLocalService, then logs in through
 * SendInitPackageAsync, which also registers this instance as a user of a process-wide
 * notification server. SendTransactionAsync and Refund start their encrypted request on a
 * background task held in _activePaymentTask and return at once. WaitForTransactionEnd then races
 * that task against TENDER_FINAL display events from the shared server and a timeout, while
 * status, cancel, diagnosis and reconciliation requests are awaited directly. CloseAsync logs out
 * and releases the shared server, stopping it when the last registered instance leaves.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Adyen;
using Adyen.ApiSerialization;
using Adyen.Model.TerminalApi;
using Adyen.Model.TerminalApi.Message;
using Adyen.Security;
using Adyen.Service;
using zaltelin.Payments.Abstractions;
using zaltelin.Payments.Abstractions.Enums;
using zaltelin.Payments.Abstractions.Interfaces;
using zaltelin.Payments.Abstractions.Models;
using zaltelin.Payments.Adyen.Models;
using zaltelin.Payments.Adyen.Exceptions;
using zaltelin.Payments.Adyen.Services;
using zaltelin.Payments.Adyen.Mappers;
using zaltelin.Payments.Adyen.Wrappers;
using zaltelin.Payments.Adyen.Enums;

namespace zaltelin.Payments.Adyen
{
    /// <summary>
    /// One instance per terminal session: instance fields hold that terminal's config, credentials
    /// and running transaction, while the static fields share a single reference-counted
    /// notification server across all instances.
    /// </summary>
    public class AdyenTerminalConnection : ITerminalConnection
    {
        //wspólny port z racji singletona serwera HTTP oraz braku możliwości rozdzielenia zdarzeń pomiędzy instanacjami serwera
        private CancellationTokenSource tokenSource;
        private readonly ILogger logger;
        /// <summary>
        /// Created in InitializeAsync; the request methods use it without a null check, so calls
        /// made before initialization throw, or are caught and logged where the method has a try
        /// block.
        /// </summary>
        private TerminalApiLocalService terminalApiLocalService;
        /// <summary>
        /// Static lock guarding _serverUsers, each instance's serverAcquired flag and the creation
        /// and shutdown of _sharedServer across instances.
        /// </summary>
        private static readonly object _serverLock = new object();
        /// <summary>
        /// Background request started by SendTransactionAsync or Refund; a new call replaces the
        /// reference, and WaitForTransactionEnd awaits it and sets it back to null when its wait
        /// ends.
        /// </summary>
        private Task<AdyenTerminalData> _activePaymentTask;
        /// <summary>
        /// Listener shared by every instance; its OnDisplayMessageReceived event supplies the
        /// intermediate transaction statuses that WaitForTransactionEnd reports.
        /// </summary>
        private static AdyenNotificationServer _sharedServer;
        /// <summary>
        /// Number of instances that have registered with the shared server; CloseAsync stops the
        /// server when this drops to zero.
        /// </summary>
        private static int _serverUsers;
        /// <summary>
        /// Keeps repeated InitializeServer calls from counting this instance more than once, and
        /// lets CloseAsync decrement _serverUsers only if this instance was counted.
        /// </summary>
        private bool serverAcquired;
        private readonly IAdyenLocalWrapper adyenLocalWrapper;
        private readonly IAdyenMapper adyenMapper;
        private readonly IAdyenHttpClientFactory httpClientFactory;
        /// <summary>
        /// Built in InitializeAsync with the terminal's nexo endpoint on port 8443 and the
        /// connection timeout converted to whole milliseconds.
        /// </summary>
        public Config config { get; set; }
        /// <summary>
        /// Passed with every request sent through terminalApiLocalService, so each message goes out
        /// encrypted with the key details given to InitializeAsync.
        /// </summary>
        public EncryptionCredentialDetails encryptionCredentialDetails { get; set; }
        public Client Client { get; set; }
        /// <summary>
        /// Adres IP terminala
        /// </summary>
        public IPAddress TerminalInterface { get; private set; }
        /// <summary>
        /// Service ID of the latest payment or refund; only SendTransactionAsync and Refund assign
        /// it, and CancelSellAsync and CheckLastPaymentStatus pass it to the wrapper to identify
        /// that transaction.
        /// </summary>
        private string activeTransactionServiceId;
        /// <summary>
        /// Stored so SendInitPackageAsync, which is public and can be called again, builds its
        /// login request from the same data.
        /// </summary>
        public AdyenLoginModel LoginModel { get; private set; }
        /// <summary>
        /// Handed to the wrapper when payment and refund requests are built.
        /// </summary>
        public AdyenAppInfo AdyenAppInfo { get; private set; }

        /// <summary>
        /// Passes a null factory, so InitializeAsync falls back to the static
        /// AdyenHttpClientFactory.
        /// </summary>
        public AdyenTerminalConnection(IAdyenLocalWrapper adyenLocalWrapper, IAdyenMapper adyenMapper, ILogger logger) : this(adyenLocalWrapper, adyenMapper, logger, null) { }

        /// <summary>
        /// Only stores dependencies; no network or server work happens until InitializeAsync runs.
        /// </summary>
        public AdyenTerminalConnection(IAdyenLocalWrapper adyenLocalWrapper, IAdyenMapper adyenMapper, ILogger logger, IAdyenHttpClientFactory httpClientFactory)
        {
            this.adyenLocalWrapper = adyenLocalWrapper;
            this.adyenMapper = adyenMapper;
            this.logger = logger;
            this.httpClientFactory = httpClientFactory;
        }

        /// <summary>
        /// Zwraca stan połączenia
        /// </summary>
        public ConnectionState State { get; private set; }

        /// <summary>
        /// Registers with the shared server, then sends an encrypted LoginRequest. A Success result
        /// sets State to Connected and returns true; any other result sets Disconnected, logs the
        /// parsed AdditionalResponse and returns false.
        /// </summary>
        public async Task<bool> SendInitPackageAsync(bool inclusiveAccess = true, IProgress<string> progress = null)
        {
            logger.LogInfo("Adyen: Rozpoczynam procedurę inicjalizacji (InitPackage).");
            // Runs before the login so the notification listener exists for later status events;
            // it also counts this instance as a server user, which CloseAsync undoes.
            InitializeServer();
            logger.LogInfo($"Weryfikacja połączenia z terminalem ({config.LocalTerminalApiEndpoint})...");

            SaleToPOIRequest loginRequest = adyenLocalWrapper.GetLoginRequest(LoginModel);
            var response = await terminalApiLocalService.RequestEncryptedAsync(loginRequest, encryptionCredentialDetails, tokenSource.Token);

            // Sprawdzenie (1): Czy Response w ogóle istnieje?
            var appsResp = response?.MessagePayload as LoginResponse;
            // A null response or a payload of another type skips both branches and returns false
            // without changing State; InitializeAsync then sets Disconnected itself.
            if (appsResp != null)
            {
                if (appsResp.Response.Result == global::Adyen.Model.TerminalApi.ResultType.Success)
                {
                    State = ConnectionState.Connected;
                    logger.LogDebug("Pomyślnie nawiązano/odnowiono sesję z terminalem Adyen.");
                    logger.LogDebug("Adyen: Login Successful. Connection State -> Connected.");
                    return true;
                }
                else
                {
                    State = ConnectionState.Disconnected;
                    // The code treats AdditionalResponse as an &-separated, URL-encoded key=value
                    // list and extracts the message and warnings for the log.
                    string msg = PrepareWrongLoginLog(appsResp.Response.AdditionalResponse);
                    logger.LogDebug($"Adyen: Terminal połączony, ale Login odrzucony: {appsResp.Response.Result} message:\n {msg}");
                    return false;
                }
            }
            // BRAK ODPOWIEDZI (TIMEOUT / NULL)
            else
                return false;
        }
        /// <summary>
        /// Inicjuje połączenie z terminalem
        /// </summary>
        /// <param name="terminalInterface">Adres IP terminala</param>
        public async Task<bool> InitializeAsync(IPAddress terminalInterface, string keyIdentifier, string password, int keyVersion, AdyenLoginModel loginModel, AdyenAppInfo adyenAppInfo, TimeSpan timeout, global::Adyen.Model.Environment environment = global::Adyen.Model.Environment.Test, IProgress<string> progress = null)
        {
            // Any State other than Disconnected throws, so a connected instance must go through
            // CloseAsync, which sets Disconnected, before it can be initialized again.
            if (State != ConnectionState.Disconnected)
            {
                throw new AlreadyInitializedException();
            }
            if (terminalInterface == null)
            {
                throw new ArgumentNullException(nameof(terminalInterface));
            }
            if (keyIdentifier == null)
            {
                throw new ArgumentNullException(nameof(keyIdentifier));
            }
            if (password == null)
            {
                throw new ArgumentNullException(nameof(password));
            }
            // Only zero is rejected as a key version; negative values pass this check.
            if (keyVersion == 0)
            {
                throw new ArgumentNullException(nameof(keyVersion));
            }

            if (loginModel == null)
            {
                throw new ArgumentNullException(nameof(loginModel));
            }
            // Set before any network work, so a second InitializeAsync started during login finds
            // a non-Disconnected state and throws AlreadyInitializedException.
            State = ConnectionState.Initializing;
            progress?.Report($"Próba powiązania z terminalem działającym na adresie IP {terminalInterface}");
            logger.LogDebug($"Próba powiązania z terminalem działającym na adresie IP {terminalInterface}");
            LoginModel = loginModel;
            AdyenAppInfo = adyenAppInfo;
            TerminalInterface = terminalInterface;
            // The endpoint is the terminal's address on port 8443 under /nexo/. The timeout is
            // truncated to whole milliseconds, so a 30-second TimeSpan gives 30000 and 1.5 ms
            // gives 1.
            config = new Config
            {
                Environment = environment,
                LocalTerminalApiEndpoint = $"https://{terminalInterface}:8443/nexo/",
                Timeout = (int)timeout.TotalMilliseconds
            };
            // The identifier, passphrase and version must match the shared key set up for the
            // terminal's encrypted local API; the crypto version is fixed at 1.
            encryptionCredentialDetails = new EncryptionCredentialDetails()
            {
                KeyIdentifier = keyIdentifier,
                Password = password,
                KeyVersion = keyVersion,
                AdyenCryptoVersion = 1
            };

            // An injected factory takes precedence, and the ?? also falls back to the static
            // factory when the injected one returns null.
            var httpClient = httpClientFactory?.Create(config, environment, logger) ?? AdyenHttpClientFactory.Create(config, environment, logger);
            Client = new Client(config, httpClient);

            // Wires the SDK's serializer and encryptor so RequestEncryptedAsync can wrap every
            // message sent from this class in the secured envelope.
            terminalApiLocalService = new TerminalApiLocalService(
                client: Client,
                serializer: new SaleToPoiMessageSerializer(),
                encryptor: new SaleToPoiMessageSecuredEncryptor(),
                securedSerializer: new SaleToPoiMessageSecuredSerializer()
            );
            // A fresh source for this session; login, logout, diagnosis, payment and refund
            // requests pass its token, while cancel, status and report requests do not.
            tokenSource = new CancellationTokenSource();

            //tu zestaw inicjujący kodu z załączonego SDK
            bool initialised;
            // On an exception State goes back from Initializing to Disconnected so InitializeAsync
            // can be called again, and the exception still reaches the caller.
            try
            {
                initialised = await SendInitPackageAsync();
            }
            catch
            {
                State = ConnectionState.Disconnected;
                throw;
            }
            // Overrides what SendInitPackageAsync set, so a missing login response also ends in
            // Disconnected rather than staying Initializing.
            State = initialised ? ConnectionState.Connected : ConnectionState.Disconnected;
            if (State == ConnectionState.Connected)
            {
                progress?.Report($"Pomyślnie powiązano z terminalem działającym na adresie IP {terminalInterface}");
                logger.LogDebug($"Pomyślnie powiązano z terminalem działającym na adresie IP {terminalInterface}");
            }
            return initialised;
        }
        /// <summary>
        /// Wysyła zapytanie powodujące rozpoczęcie transakcji.
        /// </summary>
        /// <param name="type">rodzaj transakcji</param>
        /// <param name="value">Kwota brutto</param>
        /// <param name="operatorCode">Numer operatora</param>
        /// <param name="paymentTitle">Opis płatności wieloformowej</param>
        /// <param name="STANNumber">numer transakcji</param>
        public async Task<bool> SendTransactionAsync(enumTransactionType type, decimal value, string transactionId = null, int? operatorCode = null, string paymentTitle = null, int? STANNumber = null, string posData = null, string requestServiceId = null, bool isBlikPayment = false, bool isFiscalServerUsed = false)
        {
            // Returns false only when requestServiceId is empty; otherwise it starts the payment
            // in the background and returns true at once, leaving the outcome to
            // WaitForTransactionEnd.
            if (string.IsNullOrEmpty(requestServiceId))
            {
                logger.LogInfo("Błąd wysłania transakcji do terminala: parametr requestServiceId nie został podany");
                return false;
            }
            // Currency is fixed to PLN here, and the last argument is the negation of
            // isFiscalServerUsed, so it is true when no fiscal server is used.
            var paymentRequest = adyenLocalWrapper.GetPaymentRequest(
                value,
                currency: "PLN",
                AdyenAppInfo,
                serviceId: requestServiceId,
                transactionId,
                isBlikPayment,
                !isFiscalServerUsed
            );

            // Recorded before the task starts so CancelSellAsync can name this transaction while
            // the terminal is still processing it.
            activeTransactionServiceId = requestServiceId;

            // Task.Run returns immediately; exceptions from the request stay inside the task and
            // surface only when WaitForTransactionEnd inspects or awaits it.
            _activePaymentTask = Task.Run(async () =>
            {
                var response = await terminalApiLocalService.RequestEncryptedAsync(paymentRequest, encryptionCredentialDetails, tokenSource.Token);

                var payResp = response?.MessagePayload as PaymentResponse;
                if (payResp != null)
                {
                    // A non-success result is still mapped and returned, so a declined payment
                    // reaches WaitForTransactionEnd as data and is reported as completed but not
                    // approved.
                    if (payResp.Response.Result != global::Adyen.Model.TerminalApi.ResultType.Success)
                    {
                        var msg = payResp.Response.AdditionalResponse;

                        DecodeAdyenError(msg);
                        return adyenMapper.MapToTerminalData(payResp);
                    }
                    return adyenMapper.MapToTerminalData(payResp);
                }

                // Null means the terminal returned nothing usable as a PaymentResponse;
                // WaitForTransactionEnd turns it into a failure.
                return null;
            });

            return true;
        }
        /// <summary>
        /// Wysyła zapytanie o anulowanie aktualnego procesu sprzedaży/autoryzacji
        /// </summary>
        public async Task<bool> CancelSellAsync(string serviceId = null)
        {
            // With no recorded transaction nothing is sent and true is returned. Otherwise the
            // cancel carries both the caller's serviceId and the payment's ID; the response is not
            // inspected, so true only means the request completed without throwing.
            if (string.IsNullOrEmpty(activeTransactionServiceId))
            {
                logger.LogInfo("Brak aktywnej transakcji do anulowania.");
                return true;
            }

            var cancelRequest = adyenLocalWrapper.GetCancelSellRequest(serviceId, activeTransactionServiceId);
            await terminalApiLocalService.RequestEncryptedAsync(cancelRequest, encryptionCredentialDetails);
            return true;
        }
        /// <summary>
        /// Wysyła zapytanie o status ostatniej transakcji
        /// </summary>
        public async Task<ITerminalData> CheckLastPaymentStatus(string requestServiceId = null, bool isFiscalServerUsed = false, IProgress<string> progress = null)
        {
            // Returns null for an empty ID. The status request carries both the caller's ID and
            // activeTransactionServiceId, which is null if no payment or refund was sent on this
            // instance.
            if (string.IsNullOrEmpty(requestServiceId))
            {
                logger.LogInfo("Nie podano ID ostatniej transakcji.");
                return null;
            }
            var statusRequest = adyenLocalWrapper.GetTransactionStatusRequest(requestServiceId, activeTransactionServiceId, !isFiscalServerUsed);
            var response = await terminalApiLocalService.RequestEncryptedAsync(statusRequest, encryptionCredentialDetails);

            // Data is returned only when the status response repeats an original PaymentResponse;
            // other payload shapes return null, so null does not tell a missing transaction apart
            // from an unexpected reply.
            var statusResp = response?.MessagePayload as TransactionStatusResponse;
            if (statusResp != null)
            {
                // Pobieramy zagnieżdżoną transakcję (Repeated Response)
                var repeated = statusResp.RepeatedMessageResponse;
                if (repeated != null)
                {
                    var originalTx = repeated.RepeatedResponseMessageBody.MessagePayload as PaymentResponse;
                    if (originalTx != null)
                    {
                        logger.LogInfo("[STATUS] Znaleziono transakcję!");

                        return adyenMapper.MapToTerminalData(originalTx);
                    }
                }
                return null;
            }
            return null;
        }

        /// <summary>
        /// Kończy transakcję z terminalem i przywraca stan początkowy po wykonaniu transakcji
        /// </summary>
        public async Task CloseAsync(string serviceId = null, IProgress<string> progress = null)
        {
            // Logout errors, including a connection that was never initialized, are logged and
            // swallowed so the server release and the Disconnected state below are still reached.
            progress?.Report("Zamykanie połączenia z terminalem...");

            try
            {
                SaleToPOIRequest logoutRequest = adyenLocalWrapper.GetLogoutRequest(serviceId);
                await terminalApiLocalService.RequestEncryptedAsync(logoutRequest, encryptionCredentialDetails, tokenSource.Token);
            }
            catch (Exception e)
            {
                logger.LogError($"Błąd zamykania połączenia z terminalem {e}");
            }
            // Decrements the shared count once per registered instance under the static lock; the
            // last instance to close stops and drops the server, and the next InitializeServer
            // creates a new one.
            lock (_serverLock)
            {
                if (serverAcquired)
                {
                    serverAcquired = false;
                    if (--_serverUsers == 0)
                        ShutdownServer();
                }
            }
            State = ConnectionState.Disconnected;
        }
        /// <summary>
        /// Generuje dzienny raport na podstawie transakcji wykonanych od ostatniego zamknięcia dziennego
        /// </summary>
        public async Task<IDailyReport> RetrieveDaylyReport(string serviceId = null)
        {
            // Building the request sits outside the try, so wrapper errors propagate; send errors
            // are logged and, like a null or non-reconciliation payload, result in null.
            SaleToPOIRequest statusRequest = adyenLocalWrapper.GetDailyReportRequest(serviceId);
            try
            {
                var response = await terminalApiLocalService.RequestEncryptedAsync(statusRequest, encryptionCredentialDetails);
                if (response?.MessagePayload is ReconciliationResponse reconciliationResponse)
                {
                    return adyenMapper.MapToDailyReport(reconciliationResponse);
                }

            }
            catch (Exception e)
            {
                logger.LogError($"[RAPORT] Błąd: " + e.Message);
            }
            return null;
        }

        /// <summary>
        /// Uzgodnienie w Adyen wykonuje RetrieveDaylyReport (ReconciliationRequest)
        /// </summary>
        public Task<bool> ReconciliationAsync()
        {
            // Throws on every call, so callers going through the interface must handle
            // NotSupportedException for this connection type.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Sprawdza czy terminal jest online poprzez wysłanie zapytania diagnostycznego
        /// przy każdym błędzie lub zwróceniu przez terminal nieudanej odpowiedzi ustawiany jest status  ConnectionState.Disconnected
        /// Sprawdzenie jest realizowane poprzez oczekiwanie na odpowiedz terminala, czas oczekiwania jest zgodny z ustawionym limitem czasu połączenia.
        /// </summary>
        /// 
        /// <param name="serviceId">formalnie opcjonalny parametr ale w praktyce potrzebny</param>
        /// <returns>true jeżeli połączenie się wykonało poprawnie, false w przypadku błędu lub braku odpowiedzi</returns>
        public async Task<bool> TestConnectionAsync(string serviceId = null)
        {
            try
            {
                var diagnosisRequest = adyenLocalWrapper.GetDiagnosisRequest(serviceId);
                var response = await terminalApiLocalService.RequestEncryptedAsync(diagnosisRequest, encryptionCredentialDetails, tokenSource.Token);

                var msgResp = response?.MessagePayload as DiagnosisResponse;
                // A response of another type skips this block and reaches the Disconnected/false
                // path below, the same as a timeout or an exception.
                if (msgResp != null)
                {
                    if (msgResp.Response.Result == global::Adyen.Model.TerminalApi.ResultType.Success)
                    {
                        State = ConnectionState.Connected;
                        return true;
                    }
                    else
                    {
                        State = ConnectionState.Disconnected;
                        return false;
                    }
                }
            }
            catch (TaskCanceledException)
            {
                // Caught before the general handler because it is the more specific type; both
                // handlers fall through to Disconnected and false.
                logger.LogError("Timeout.");
            }
            catch (Exception ex)
            {
                logger.LogError("Błąd: " + ex.Message);
            }
            State = ConnectionState.Disconnected;
            return false;
        }

        /// <summary>
        /// requestuje zatwierdzenie zwrotu
        /// </summary>
        /// <param name="value">Liczba większa od zera</param>
        /// <param name="currency">Waluta transakcji, domyślnie PLN</param>
        /// <param name="requestServiceId">Identyfikator transkacji refundacji</param>
        /// <param name="transactionId">Identyfikator transakcji oryginalnej</param>
        /// <param name="isFiscalServerUsed">true: potwierdzenie drukuje kasa (ReceiptHandler), terminal go nie drukuje</param>
        /// <param name="posData">Nie używane</param>
        /// <returns></returns>
        public async Task<bool> Refund(decimal value, string currency = "PLN", string requestServiceId = null, string transactionId = null, bool isFiscalServerUsed = false, string posData = null)
        {
            // Returns false only for an empty ID; otherwise the refund starts in the background
            // and true is returned at once. An explicit null or empty currency is also replaced by
            // PLN.
            if (string.IsNullOrEmpty(requestServiceId))
            {
                logger.LogInfo("Błąd wysłania transakcji do terminala: parametr transactionServiceId nie został podany");
                return false;
            }
            var paymentRequest = adyenLocalWrapper.GetRefundRequest(
                value,
                currency: string.IsNullOrEmpty(currency) ? "PLN" : currency,
                AdyenAppInfo,
                serviceId: requestServiceId,
                transactionId,
                !isFiscalServerUsed
            );

            // Recorded before the background task so CancelSellAsync and CheckLastPaymentStatus
            // refer to this refund.
            activeTransactionServiceId = requestServiceId;
            //Oczekiwanie na odpowiedź od terminala wyzwalana jest w nowym wątku, tak by można było obserwować postęp, bądź wywołać anulowanie
            _activePaymentTask = Task.Run(async () =>
            {
                var response = await terminalApiLocalService.RequestEncryptedAsync(paymentRequest, encryptionCredentialDetails, tokenSource.Token);

                var payResp = response?.MessagePayload as PaymentResponse;
                if (payResp != null)
                {
                    // A rejected refund is mapped the same way as an approved one; Success later
                    // tells them apart by Response.Result.
                    if (payResp.Response.Result != global::Adyen.Model.TerminalApi.ResultType.Success)
                    {
                        var msg = payResp.Response.AdditionalResponse;

                        DecodeAdyenError(msg);
                        return adyenMapper.MapToTerminalData(payResp);
                    }
                    return adyenMapper.MapToTerminalData(payResp);
                }

                return null;
            });

            return true;
        }
        /// <summary>
        /// Czeka zadany czas na zakończenie transakcji na terminalu
        /// </summary>
        /// <param name="timeout">czas oczekiwania</param>
        /// <param name="progress">Callback dostarczający informacje o przebiegu transakcji umożliwiajacych śledzenie kroków transakcji za pomocą mapowania statusów Adyen (TransactionIntermediateStatusMessage.Status) do własnych kroków transakcji</param>
        /// <param name="cancellationToken">anulowanie oczekiwania , nie anuluje transakcji</param>
        /// <returns>status transakcji: anulowanie, niepowodzenie, sukces</returns>
        public async Task<TransactionWaitStatus> WaitForTransactionEnd(
            TimeSpan timeout, IProgress<TransactionIntermediateStatusMessage> progress = null,
            CancellationToken cancellationToken = default)
        {
            // WaitForActiveTaskAsync gives a just-started payment or refund about two seconds to
            // appear before this reports a failure.
            if (!await WaitForActiveTaskAsync())
                return Fail("Brak aktywnej transakcji (Timeout startu)");

            // Completed from the display-event handler on TENDER_FINAL; after it wins the race the
            // code still awaits the payment task for the result, and that await has no timeout of
            // its own.
            var tenderFinalTcs = new TaskCompletionSource<bool>();

            // Runs on the thread that raises the server event; every status goes to progress, and
            // TrySetResult makes repeated TENDER_FINAL events harmless.
            void OnStatus(AdyenTransactionStatus status)
            {
                progress?.Report(new TransactionIntermediateStatusMessage(){Status = MapAdyenStatusToIntermediate(status)});
                if (status == AdyenTransactionStatus.TENDER_FINAL)
                {
                    tenderFinalTcs.TrySetResult(true);
                }
            }

            try
            {
                // Subscribed only for this wait and removed in finally; because the server is
                // shared, instances waiting at the same time all receive the same status events.
                _sharedServer.OnDisplayMessageReceived += OnStatus;
                // Three-way race between the payment response, a TENDER_FINAL notification and the
                // delay. Cancelling cancellationToken only completes the delay as a canceled task,
                // ending the wait without cancelling the terminal transaction.
                var completedTask = await Task.WhenAny(_activePaymentTask, tenderFinalTcs.Task, Task.Delay(timeout, cancellationToken));

                if (completedTask == _activePaymentTask)
                {
                    // Checking IsFaulted first reports the inner exception's message instead of
                    // letting await rethrow; a canceled request task is not faulted, so awaiting
                    // it throws into the catch below.
                    if (_activePaymentTask.IsFaulted) return Fail(_activePaymentTask.Exception?.InnerException?.Message ?? "Błąd transakcji");

                    var result = await _activePaymentTask;
                    // An approved response gives Success with TransactionCompletedCorectly true, a
                    // declined one Success with it false, and a null result a Fail marked
                    // completed.
                    return result != null ? Success(result) : Fail("Błąd odpowiedzi terminala");
                }

                if (completedTask == tenderFinalTcs.Task)
                {
                    // The notification came first, so this waits for the payment response itself;
                    // a null result drops through to the timeout failure below.
                    var result = await _activePaymentTask;
                    if(result != null) 
                    {
                        progress?.Report(new(){ Status = TransactionIntermediateStatus.Completed, RawData = result });
                        return Success(result);
                    }
                }

                // Reached on timeout, on cancellation of the wait, or on TENDER_FINAL with a null
                // result; Canceled mirrors the wait's token and TransactionCompleted is false.
                return Fail("Przekroczono czas oczekiwania (Timeout)", cancellationToken.IsCancellationRequested, false);

            }
            catch (Exception ex)
            {
                return Fail(ex.Message);
            }
            finally 
            { 
                // Runs on every exit, so a later WaitForTransactionEnd without a new transaction
                // fails in WaitForActiveTaskAsync instead of reusing the old task.
                _sharedServer.OnDisplayMessageReceived -= OnStatus;
                _activePaymentTask = null; 
            }
        }

        /// <summary>
        /// Checked top to bottom; NONE, the balance-query group and any value not listed all yield
        /// InProgressUnknown. For example PIN_ENTERED maps to CardInserted and DECLINED to
        /// Completed.
        /// </summary>
        private TransactionIntermediateStatus MapAdyenStatusToIntermediate(AdyenTransactionStatus status)
        {
            if (status == AdyenTransactionStatus.NONE)
                return TransactionIntermediateStatus.InProgressUnknown;

            // Inicjalizacja / Stan początkowy
            if (status == AdyenTransactionStatus.TENDER_CREATED)
                return TransactionIntermediateStatus.TransactionStartMessageReceived;

            // Włożenie karty
            if (status == AdyenTransactionStatus.CARD_PRESENTED ||
                status == AdyenTransactionStatus.CARD_INSERTED ||
                status == AdyenTransactionStatus.CARD_SWIPED ||
                status == AdyenTransactionStatus.PROCESSING ||
                status == AdyenTransactionStatus.PIN_ENTERED)
                return TransactionIntermediateStatus.CardInserted;

            // Wybór aplikacji (działa pozornie jak włożenie karty)
            if (status == AdyenTransactionStatus.WAIT_FOR_APP_SELECTION ||
                status == AdyenTransactionStatus.ASK_DCC ||
                status == AdyenTransactionStatus.ASK_GRATUITY ||
                status == AdyenTransactionStatus.PROVIDE_CARD_DETAILS)
                return TransactionIntermediateStatus.TransactionInProgress;

            // Odpowiedzi od serwera / Zatwierdzenie autoryzacji
            if (status == AdyenTransactionStatus.APPLICATION_SELECTED ||
                status == AdyenTransactionStatus.DCC_ACCEPTED ||
                status == AdyenTransactionStatus.DCC_REJECTED ||
                status == AdyenTransactionStatus.GRATUITY_ENTERED ||
                status == AdyenTransactionStatus.CARD_DETAILS_PROVIDED)
                return TransactionIntermediateStatus.DataRequestCompleted;

            // Podpis
            if (status == AdyenTransactionStatus.ASK_SIGNATURE)
                return TransactionIntermediateStatus.SignatureQuestionReceived;
            if (status == AdyenTransactionStatus.CHECK_SIGNATURE)
                return TransactionIntermediateStatus.SignatureFinishedMessageReceived;
            if (status == AdyenTransactionStatus.SIGNATURE_CHECKED)
                return TransactionIntermediateStatus.SignatureAccepted;

            // Pin
            if (status == AdyenTransactionStatus.WAIT_FOR_PIN)
                return TransactionIntermediateStatus.PINQuestionReceived;

            // Drukowanie paragonu
            if (status == AdyenTransactionStatus.PRINT_RECEIPT)
                return TransactionIntermediateStatus.PrintReceiptMessageReceived;
            if (status == AdyenTransactionStatus.RECEIPT_PRINTED)
                return TransactionIntermediateStatus.TransactionPrintEndMessageReceived;

            // Wyciągnij kartę
            if (status == AdyenTransactionStatus.REMOVE_CARD)
                return TransactionIntermediateStatus.QuestionAboutRemovingCardReceived;
            if (status == AdyenTransactionStatus.CARD_REMOVED)
                return TransactionIntermediateStatus.CardRemoved;

            // Status finałowy (sukces/odmowa)
            if (status == AdyenTransactionStatus.APPROVED ||
                status == AdyenTransactionStatus.DECLINED ||
                status == AdyenTransactionStatus.CANCELED ||
                status == AdyenTransactionStatus.TENDER_FINAL)
                return TransactionIntermediateStatus.Completed;

            // Zapytania informacyjne / Saldo
            if (status == AdyenTransactionStatus.BALANCE_QUERY_STARTED ||
                status == AdyenTransactionStatus.BALANCE_QUERY_COMPLETED ||
                status == AdyenTransactionStatus.LOAD_STARTED)
                return TransactionIntermediateStatus.InProgressUnknown;

            // Fallback for any enum value not matched above, so unlisted statuses are reported as
            // an unknown in-progress step rather than throwing.
            return TransactionIntermediateStatus.InProgressUnknown;
        }
        /// <summary>
        /// Polls every 100 ms at most 20 times, giving up after roughly two seconds if no task was
        /// started; an existing task returns true immediately.
        /// </summary>
        private async Task<bool> WaitForActiveTaskAsync()
        {
            for (int i = 0; i < 20 && _activePaymentTask == null; i++) await Task.Delay(100);
            return _activePaymentTask != null;
        }

        /// <summary>
        /// Both callers pass a result already checked for null; a Success result marks it approved,
        /// anything else rejected, and both count as completed.
        /// </summary>
        private TransactionWaitStatus Success(AdyenTerminalData rawData=null)
        {
            bool isSuccess = rawData.Response.Result == AdyenResultType.Success;
            return new TransactionWaitStatus 
                { 
                    TransactionCompleted = true,
                    TransactionCompletedCorectly = isSuccess,
                    Message = isSuccess ? "Zatwierdzona" : "Odrzucona", 
                    RawData = rawData
                };
        }
        /// <summary>
        /// Defaults describe a finished but unsuccessful transaction; the timeout path overrides
        /// completed to false and passes the token's cancellation state.
        /// </summary>
        private TransactionWaitStatus Fail(string msg, bool canceled = false, bool completed = true)
        {
            return new TransactionWaitStatus 
                { 
                    Message = msg, 
                    Canceled = canceled,
                    TransactionCompleted = completed,
                    TransactionCompletedCorectly = false
                };
        }

        /// <summary>
        /// Registers this instance at most once, then ensures the static server exists and runs: it
        /// is created on port 8080 when missing, or Start is called again when present.
        /// </summary>
        private void InitializeServer()
        {
            lock (_serverLock)
            {
                if (!serverAcquired)
                {
                    serverAcquired = true;
                    _serverUsers++;
                }
            }
            // Jeśli serwer jeszcze nie istnieje - zabezpieczamy singleton
            if (_sharedServer == null)
            {
                lock (_serverLock)
                {
                    // A failure to create or start the server is logged, not rethrown, so
                    // SendInitPackageAsync still goes on with the login.
                    try
                    {
                        _sharedServer = new AdyenNotificationServer(8080, logger);
                        _sharedServer.Start();
                    }
                    catch (Exception ex)
                    {
                        // Zabezpieczenie - jakby port był zajęty nawet przez nas (np. po restarcie aplikacji)
                        logger.LogError($"FATAL: Nie można uruchomić serwera nasłuchującego: {ex.Message}! Poniżej log: {ex}");
                    }
                }
            }
            else
            {
                // Jeśli serwer istnieje, ale z jakiegoś powodu się zatrzymał - wznawiamy (Start)
                _sharedServer.Start();
            }
        }

        /// <summary>
        /// Called only from CloseAsync while it holds _serverLock; clearing the field makes the
        /// next InitializeServer build a new server.
        /// </summary>
        private static void ShutdownServer()
        {
            if (_sharedServer != null)
            {
                _sharedServer.Stop();
                _sharedServer = null; // Usuwamy referencję (zwalnia połączenie sieciowe)
            }
        }
        /// <summary>
        /// Odkodowuje rozbudowane błędy Adyen dla JSON
        /// </summary>
        /// <param name="base64String"></param>
        /// <returns></returns>
        private string DecodeAdyenError(string base64String)
        {
            // Reads the input as Base64-encoded UTF-8 JSON and returns its message property, or
            // the whole JSON when there is none. Empty input and any decode or parse error give
            // fixed fallback texts instead of throwing.
            try
            {
                if (string.IsNullOrEmpty(base64String)) return "Błąd terminala";

                // 1. Dekodujemy Base64 do bajtów
                byte[] data = Convert.FromBase64String(base64String);

                // 2. Konwertujemy bajty na JSON (UTF8)
                string jsonString = Encoding.UTF8.GetString(data);

                // 3. Wyciągamy pole "message" używając wbudowanego System.Text.Json
                using var doc = JsonDocument.Parse(jsonString);
                if (doc.RootElement.TryGetProperty("message", out var messageElement))
                {
                    // A non-string message value makes GetString throw, which the catch below
                    // turns into the fallback text.
                    return messageElement.GetString(); // Zwraca np. "Karta zablokowana..."
                }

                return jsonString; // Zwraca cały JSON, jeśli nie znajdzie "message"
            }
            catch
            {
                return "Błąd walidacji płatności";
            }
        }
        /// <summary>
        /// Odkodowuje rozbudowane błędy Adyen dla SaleToPOIRequest:LoginRequest
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        private string PrepareWrongLoginLog(string message)
        {
            // Splits on & and =, URL-decodes values and appends the message and its Value: part,
            // then each warning line. Example: message=Bad+key%2C+Value%3A+app1%2C+x&warnings=w1
            // yields Bad key, Value: app1, x, then app1, then w1. Null input or a repeated key
            // throws here and returns the fixed parsing-error text.
            try
            {

                string resultLog = string.Empty;
                var params_ = message.Split('&')
                                     .Select(p => p.Split('='))
                                     .ToDictionary(
                                         kv => kv[0],
                                         kv => kv.Length > 1 ? WebUtility.UrlDecode(kv[1]) : ""
                                     );

                if (params_.TryGetValue("message", out var msg))
                {
                    resultLog += msg + "\n";

                    if (msg.Contains("Value:"))
                    {
                        string app = msg.Split(new[] { "Value:" }, StringSplitOptions.None)[1].Split(',')[0].Trim();
                        resultLog += app + "\n";
                    }
                }
                if (params_.TryGetValue("warnings", out var warnings))
                {
                    // Each warning line becomes its own log line; blank entries left between \r
                    // and \n are dropped by RemoveEmptyEntries.
                    var lines = warnings
                        .Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(w => w.Trim())
                        .ToList();
                    foreach (var item in lines)
                    {
                        resultLog += item + "\n";
                    }

                }
                return resultLog;
            }
            catch { return "Błąd parsowania informacji"; }
        }
    }
}
