/*
 * Drives an eService card terminal over TCP. Most operations build a prompt with
 * transactionContentService, wrap it with PrepareMessage, send it through
 * tcpCommunicationService.SendDataAsync and turn the reply into EServiceTerminalData with
 * messageParseService.Create. InitializeAsync has to run first, from Idle; it stores the endpoint,
 * cash register number and incoming port that every later request and reconnection reuses. Sale,
 * refund, reconciliation, last-payment and report operations first call PrepareTerminal to clear a
 * pending transaction end or a completed batch. All except the report then require ReadStatus to
 * show Ready. WaitForTransactionEnd polls the status, finishes the transaction, answers signature
 * prompts and reports progress through EvalProgress.
 */
using zaltelin.Payments.Abstractions.Enums;
using zaltelin.Payments.Abstractions.Interfaces;
using zaltelin.Payments.Abstractions.Models;
using zaltelin.Payments.eService.Enums;
using zaltelin.Payments.eService.Exceptions;
using zaltelin.Payments.eService.Models;
using zaltelin.Payments.eService.Services;
using System;
using System.Diagnostics;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace zaltelin.Payments.eService
{
    /// <summary>
    /// State goes Idle to Connecting to Connected in InitializeAsync, and back to Idle when
    /// connecting fails, when SendInitPackageAsync fails, or in CloseAsync.
    /// </summary>
    public class EServiceTerminalConnection : ITerminalConnection, IDisposable
    {
        /// <summary>
        /// Created by the constructor rather than injected, so each connection object owns its own
        /// TCP session.
        /// </summary>
        private readonly ITcpCommunicationService tcpCommunicationService;
        private readonly IEServiceTransactionContentService transactionContentService;
        private readonly IVerifySignatureAsk verifySignatureAsk;
        /// <summary>
        /// Its Create is the single place where raw reply text becomes EServiceTerminalData for
        /// every request in this class.
        /// </summary>
        private EServiceMessageParseService messageParseService;
        private readonly ILogger _logger;
        /// <summary>
        /// Created each time a connection is established; CloseAsync cancels it, and both
        /// CloseAsync and Dispose release it and set it to null.
        /// </summary>
        private CancellationTokenSource tokenSource;
        public IPAddress TerminalInterface { get; private set; }
        public int TerminalPort { get; private set; }
        public IPAddress LocalInterface { get; private set; }
        public ConnectionState State { get; private set; }

        public EServiceTerminalConnection(IEServiceTransactionContentService transactionContentService,
            IVerifySignatureAsk verifySignatureAsk,
            EServiceMessageParseService messageParseService,
            ILogger logger)
        {
            this.transactionContentService = transactionContentService;
            this.verifySignatureAsk = verifySignatureAsk;
            this.messageParseService = messageParseService;
            this._logger = logger;
            tcpCommunicationService = new TcpCommunicationService();
            // Registers the code-page encoding provider so that Encoding.GetEncoding can return
            // legacy code pages, which are not built into .NET Core and later.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        /// <summary>
        /// Checks preconditions, stores the connection settings and opens the TCP session. The
        /// result is the TCP service's result. Any exception is logged, State is reset to Idle and
        /// the exception is rethrown, so the caller sees the original error.
        /// </summary>
        public async Task<bool> InitializeAsync(IPAddress localInterface, IPAddress terminalInterface, int? terminalPort, string cashRegisterNumber = "1", int? inPort = default, IProgress<string> progress = default)
        {
            try
            {
                // Only an Idle connection may be initialized; Connecting or Connected raises
                // AlreadyInitializedException.
                if (State != ConnectionState.Idle)
                    throw new AlreadyInitializedException();
                if (localInterface == null)
                    throw new ArgumentNullException(nameof(localInterface));
                if (terminalInterface == null)
                    throw new ArgumentNullException(nameof(terminalInterface));
                if (!terminalPort.HasValue)
                    throw new ArgumentNullException(nameof(terminalPort));

                // A null argument falls back to the same "1" as the parameter default; this value
                // goes into every prompt built later.
                this.cashRegisterNumber = cashRegisterNumber ?? "1";
                State = ConnectionState.Connecting;
                progress?.Report($"Próba powiązania z terminalem działającym na adresie IP {terminalInterface}");
                _logger.LogDebug($"Próba powiązania z terminalem działającym na adresie IP {terminalInterface}");
                TerminalInterface = terminalInterface;
                TerminalPort = terminalPort.Value;
                LocalInterface = localInterface;
                // Kept so that SendInitPackageAsync can reconnect through the same incoming port.
                this.incomingPort = inPort;
                bool result = await this.tcpCommunicationService.InitializeAsync(terminalInterface, terminalPort.Value, localInterface, inPort, progress);
                // A false result leaves the connection Idle, so InitializeAsync may be called
                // again.
                State = result == true ? ConnectionState.Connected : ConnectionState.Idle;
                // The token source is created only when both this object's State and the transport
                // report a live connection.
                if (State == ConnectionState.Connected && tcpCommunicationService.IsConnected)
                {
                    progress?.Report($"Pomyślnie powiązano z terminalem działającym na adresie IP {terminalInterface}");
                    _logger.LogDebug($"Pomyślnie powiązano z terminalem działającym na adresie IP {terminalInterface}");
                    tokenSource = new CancellationTokenSource();
                }
                return result;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Błąd podczas inicjalizacji połączenia");
                State = ConnectionState.Idle;
                throw;
            }
        }
        /// <summary>
        /// On a live connection, success just means a status read that completes successfully.
        /// Without one, it reconnects using the endpoint and port stored by an earlier
        /// InitializeAsync. Unlike InitializeAsync, it swallows every exception and returns false
        /// with State set to Idle.
        /// </summary>
        public async Task<bool> SendInitPackageAsync(bool inclusiveAccess = true, IProgress<string> progress = default)
        {
            try
            {
                if (tcpCommunicationService.IsConnected)
                {
                    // Only the completion status is checked; the terminal does not have to be
                    // Ready, unlike in TestConnectionAsync.
                    var status = await ReadStatus();
                    if (status.TransactionCompletionStatus == CompletionStatus.Successful)
                        return true;
                    return false;
                }

                // No progress reporter is passed to the reconnect, so only the success message
                // below reaches the caller.
                bool result = await this.tcpCommunicationService.InitializeAsync(TerminalInterface, TerminalPort, LocalInterface, incomingPort);
                State = result == true ? ConnectionState.Connected : ConnectionState.Idle;
                if (State == ConnectionState.Connected && tcpCommunicationService.IsConnected)
                {
                    progress?.Report($"Pomyślnie odnowiono połączenie z terminalem działającym na adresie IP {TerminalInterface}");
                    _logger.LogDebug($"Pomyślnie odnowiono połączenie z terminalem działającym na adresie IP {TerminalInterface}");
                    tokenSource = new CancellationTokenSource();
                }
                return result;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Błąd podczas inicjalizacji połączenia");
                State = ConnectionState.Idle;
                return false;
            }
        }
        /// <summary>
        /// The transport is closed only when it and State both report a connection. The finally
        /// block always cancels and drops the token source and forces State to Idle, even if Close
        /// threw or nothing was open.
        /// </summary>
        public async Task CloseAsync(string serviceId = default, IProgress<string> progress = default)
        {
            try
            {
                if (tcpCommunicationService.IsConnected && State == ConnectionState.Connected)
                {
                    tcpCommunicationService.Close();
                    State = ConnectionState.Idle;
                    progress?.Report("Pomyślnie rozłączono z terminalem");
                    _logger.LogDebug("Pomyślnie rozłączono z terminalem");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Błąd podczas inicjalizacji rozłączenia się z terminalem");
            }
            finally
            {
                tokenSource?.Cancel();
                (tokenSource as IDisposable)?.Dispose();
                tokenSource = null;
                State = ConnectionState.Idle;
            }
        }
        /// <summary>
        /// Sends a status read directly, without ReadStatus's short-reply check. It returns true
        /// only when the reply is Successful and the terminal is Ready; any exception yields false.
        /// </summary>
        public async Task<bool> TestConnectionAsync(string serviceId = default)
        {
            try
            {
                var prompt = transactionContentService.TerminalStatusRead(cashRegisterNumber);
                var msg = transactionContentService.PrepareMessage(prompt);
                string response = await tcpCommunicationService.SendDataAsync(msg, _logger);
                var terminaldata = messageParseService.Create(response);
                return terminaldata.TransactionCompletionStatus == CompletionStatus.Successful &&
                    terminaldata.TransactionStatus == TransactionStatus.Ready;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Clears leftover terminal work, requires Ready, maps the abstract type and sends a
        /// TransactionBeginning request. The boolean reflects only the terminal's reply to that
        /// start request, not the outcome of the payment. Only TimeoutException is caught.
        /// TerminalIsInInvalidStateException and the NotSupportedException from GetTransactionType
        /// reach the caller.
        /// </summary>
        public async Task<bool> SendTransactionAsync(Abstractions.Enums.enumTransactionType type,
            decimal value,
            string transactionId = default,
            int? operatorCode = default,
            string paymentTitle = default,
            int? STANNumber = default,
            string posData = default,
            string requestServiceId = default,
            bool isBlikPayment = false,
            bool isFiscalServerUsed = false)
        {
            try
            {
                await PrepareTerminal();

                var status = await ReadStatus();
                if (status.TransactionStatus != TransactionStatus.Ready)
                    throw new TerminalIsInInvalidStateException($"Terminal nie jest gotowy na przyjęcie statusu jego status to {status.TransactionStatus} a wymagany jest status 'Ready'");

                // Kept in a field so the timeout handler below can put the operation's name in its
                // log line.
                transactionType = GetTransactionType(type);
                var prompt = transactionContentService.PrepareTransaction(JobIdentifier.TransactionBeginning, transactionType, value, cashRegisterNumber, paymentTitle);
                var msg = transactionContentService.PrepareMessage(prompt);
                string response = await tcpCommunicationService.SendDataAsync(msg, _logger);
                var terminaldata = messageParseService.Create(response);
                // The reply must both complete successfully and be marked valid by the parser.
                return terminaldata.TransactionCompletionStatus == CompletionStatus.Successful && terminaldata.IsValid;
            }
            catch (TimeoutException tex)
            {
                string operationName = Enum.GetName(typeof(TransactionType), transactionType);
                _logger.LogDebug("Timeout " + operationName.ToLower() + ": " + tex.Message);
                return false;
            }
        }
        /// <summary>
        /// Has no catch block, so an invalid terminal state or a transport failure propagates to
        /// the caller. The parsed reply is returned as is, whatever its completion status.
        /// </summary>
        public async Task<ITerminalData> CheckLastPaymentStatus(string requestServiceId = default, bool isFiscalServerUsed = false, IProgress<string> progress = default)
        {
            await PrepareTerminal();
            var status = await this.ReadStatus();
            if (status.TransactionStatus != TransactionStatus.Ready)
                throw new TerminalIsInInvalidStateException($"Terminal nie jest gotowy na przyjęcie statusu jego status to {status.TransactionStatus} a wymagany jest status 'Ready'");

            var prompt = transactionContentService.LastTransactionData("1", cashRegisterNumber);
            var msg = transactionContentService.PrepareMessage(prompt);
            string response = await tcpCommunicationService.SendDataAsync(msg, _logger);
            return messageParseService.Create(response);
        }
        /// <summary>
        /// Being async, the NotSupportedException is stored in the returned task and is raised when
        /// the caller awaits it, not at the call itself.
        /// </summary>
        public async Task<bool> CancelSellAsync(string serviceId = default)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// Polls the status every 250 ms until the token is cancelled, the timeout passes, or a
        /// WaitTrEnd state ends with a successful TransactionEnd. Elapsed time includes request
        /// time, so a 60 s timeout allows at most about 240 polls. The delay does not take the
        /// token, so cancellation is noticed up to one poll late.
        /// </summary>
        public async Task<TransactionWaitStatus> WaitForTransactionEnd(TimeSpan timeout, IProgress<TransactionIntermediateStatusMessage> progress = default, CancellationToken cancellationToken = default)
        {
            bool transactionEnd = false;
            EServiceTerminalData transactionData = default;
            _logger.LogDebug("Rozpoczęto oczekiwanie na zakończenie transakcji");
            Stopwatch timer = Stopwatch.StartNew();
            while (!cancellationToken.IsCancellationRequested && timer.Elapsed < timeout && !transactionEnd)
            {
                await Task.Delay(250);
                var statusData = await ReadStatus();
                if (statusData.TransactionCompletionStatus == CompletionStatus.Successful)
                {
                    // Both waiting states need a TransactionEnd request to fetch the transaction
                    // data before the code can decide anything.
                    bool isWaitSign = statusData.TransactionStatus == TransactionStatus.WaitSign;
                    bool isWaitTrEnd = (statusData.TransactionStatus == TransactionStatus.WaitTrEnd);
                    if (isWaitSign || isWaitTrEnd)
                    {
                        transactionData = await TransactionEnd();
                        EvalProgress(transactionData, progress, isWaitSign, isWaitTrEnd);

                        // The signature question is asked only when the fetched data marks the
                        // transaction as not printable. Otherwise WaitSign is simply polled again
                        // on the next pass.
                        if (isWaitSign && (transactionData.TransactionData.Details.PrintingIndicator == (int)PrintingIndicator.NotPrintableTransaction))
                        {
                            //czekamy na odpowiedź
                            bool weryfikacjaPodpisuCyfrowego = await verifySignatureAsk.IsSignCorrectAsk();
                            // The answer carries the sequence prompt number from the status reply,
                            // so the terminal can match it to the prompt it is showing.
                            await DataInput(statusData.SequencePromptNumber, weryfikacjaPodpisuCyfrowego);
                        }
                        // A failed TransactionEnd in WaitTrEnd does not end the loop; the next
                        // poll tries again.
                        if (isWaitTrEnd && transactionData.TransactionCompletionStatus == CompletionStatus.Successful)
                        {
                            transactionEnd = true;
                        }
                        // Skips the generic progress report at the bottom, because EvalProgress
                        // has already reported this pass.
                        continue;
                    }
                }
                else if (statusData.TransactionCompletionStatus == CompletionStatus.WrongTerminalStatus)
                {
                    //polecenie nie w porządku czyli zmuszamy aby to zakonczyc
                    transactionData = await TransactionEnd();
                    // WrongTerminalStatus comes from ReadStatus when the reply is empty or one
                    // character long. The wait is forced to finish with a TransactionEnd. That
                    // result is reported as finalizing only if it shows Ready.
                    EvalProgress(transactionData, progress, false, true);
                    // The loop stops here even if the forced TransactionEnd failed.
                    // TransactionCompleted will still be true, and only
                    // TransactionCompletedCorectly shows the failure.
                    transactionEnd = true;
                    continue;
                }
                //aktualizacja postępów
                EvalProgress(statusData, progress);
            }
            timer.Stop();
            _logger.LogDebug($"Koniec oczekiwania na zakończenie transakcji, cancel {cancellationToken.IsCancellationRequested}, Pomyślnie {transactionEnd}");
            // Cancellation takes priority over any data already collected, and RawData is null in
            // that case.
            if (cancellationToken.IsCancellationRequested)
            {
                return new TransactionWaitStatus()
                {
                    RawData = null,
                    Canceled = true,
                    TransactionCompleted = false,
                    TransactionCompletedCorectly = false,
                    Message = ""
                };
            }
            else if (transactionData != null)
            {
                // Reached on timeout after at least one TransactionEnd, or on normal completion.
                // TransactionCompleted mirrors the loop flag, and correctness additionally needs a
                // TransactionEnd reply with an accepted result.
                return new TransactionWaitStatus()
                {
                    RawData = transactionData,
                    Canceled = false,
                    TransactionCompleted = transactionEnd,
                    TransactionCompletedCorectly = transactionData.Command == JobIdentifier.TransactionEnd && transactionData.TransactionData.TransactionResult == TransactionResult.TransactionAccepted
                };
            }
            // Timeout before any TransactionEnd was sent, for example when the terminal stayed in
            // WaitCard the whole time.
            return new TransactionWaitStatus()
            {
                Canceled = false,
                TransactionCompleted = false,
                TransactionCompletedCorectly = false
            };
        }

        /// <summary>
        /// Clears the terminal, then requests the analysis header and walks the transaction details
        /// from index 1 upward until a reply is RequestedDataNotAvailable or GenericError. It then
        /// requests the total summary. With three stored transactions, indices 1 to 3 succeed and
        /// index 4 stops the loop, so four detail requests are sent. The detail replies only drive
        /// the loop. Any exception makes the method return null.
        /// </summary>
        public async Task<IDailyReport> RetrieveDaylyReport(string serviceId = default)
        {
            try
            {
                EServiceTerminalData details = new EServiceTerminalData();
                int i = 1;
                await PrepareTerminal();
                EServiceTerminalData printoutHeader = await TransactionAnalysisGenerate();
                do
                {
                    details = await TransactionReportTransactionDetails(i++);
                } while (details.TransactionCompletionStatus != CompletionStatus.RequestedDataNotAvailable && details.TransactionCompletionStatus != CompletionStatus.GenericError);
                var result = await TransactionReportTotalSummary();
                // The first and last transaction numbers come from the header reply, not from the
                // summary, so they are copied across before the summary data is returned.
                result.DailyReportData.NumberOfFirstTransaction = printoutHeader.DailyReportData.NumberOfFirstTransaction;
                result.DailyReportData.NumberOfLastTransaction = printoutHeader.DailyReportData.NumberOfLastTransaction;
                return result.DailyReportData;
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Requests the finished transaction's data. It never throws: any failure becomes an
        /// ApplicationInErrorState / GenericError result with IsValid false, which callers detect
        /// through TransactionCompletionStatus.
        /// </summary>
        public async Task<EServiceTerminalData> TransactionEnd()
        {
            try
            {
                var prompt = transactionContentService.TransactionEnd(cashRegisterNumber);
                var msg = transactionContentService.PrepareMessage(prompt);
                string response = await tcpCommunicationService.SendDataAsync(msg, _logger);
                return messageParseService.Create(response);
            }
            catch (Exception)
            {
                return new EServiceTerminalData()
                {
                    TransactionStatus = TransactionStatus.ApplicationInErrorState,
                    TransactionCompletionStatus = CompletionStatus.GenericError,
                    IsValid = false
                };
            }
        }
        /// <summary>
        /// Reads one stored batch record by index, starting at 1 by default. PrepareTerminal walks
        /// the indices upward until the terminal reports no more data. Failures return the same
        /// error-shaped result as TransactionEnd.
        /// </summary>
        public async Task<EServiceTerminalData> ReadBatchData(int transactoionIndex = 1)
        {
            try
            {
                var prompt = transactionContentService.ReadBatchData(transactoionIndex, cashRegisterNumber);
                var msg = transactionContentService.PrepareMessage(prompt);
                string response = await tcpCommunicationService.SendDataAsync(msg, _logger);
                return messageParseService.Create(response);
            }
            catch (Exception)
            {
                return new EServiceTerminalData()
                {
                    TransactionStatus = TransactionStatus.ApplicationInErrorState,
                    TransactionCompletionStatus = CompletionStatus.GenericError,
                    IsValid = false
                };
            }
        }
        /// <summary>
        /// Closes the batch reading in PrepareTerminal. Its reply is not inspected there; a fresh
        /// status read decides what happens next.
        /// </summary>
        private async Task<EServiceTerminalData> BatchSummary()
        {
            try
            {
                var prompt = transactionContentService.BatchSummary(cashRegisterNumber);
                var msg = transactionContentService.PrepareMessage(prompt);
                string response = await tcpCommunicationService.SendDataAsync(msg, _logger);
                return messageParseService.Create(response);
            }
            catch (Exception)
            {
                return new EServiceTerminalData()
                {
                    TransactionStatus = TransactionStatus.ApplicationInErrorState,
                    TransactionCompletionStatus = CompletionStatus.GenericError,
                    IsValid = false
                };
            }
        }
        /// <summary>
        /// Produces the report header whose first and last transaction numbers RetrieveDaylyReport
        /// copies into the final report.
        /// </summary>
        private async Task<EServiceTerminalData> TransactionAnalysisGenerate()
        {
            try
            {
                var prompt = transactionContentService.TransactionReportAnalysisGenerate(cashRegisterNumber);
                var msg = transactionContentService.PrepareMessage(prompt);
                string response = await tcpCommunicationService.SendDataAsync(msg, _logger);
                return messageParseService.Create(response);
            }
            catch (Exception)
            {
                return new EServiceTerminalData()
                {
                    TransactionStatus = TransactionStatus.ApplicationInErrorState,
                    TransactionCompletionStatus = CompletionStatus.GenericError,
                    IsValid = false
                };
            }
        }
        /// <summary>
        /// Fetches one detail record of the daily report for the given index. A GenericError
        /// result, including the one built on an exception, stops RetrieveDaylyReport's loop.
        /// </summary>
        private async Task<EServiceTerminalData> TransactionReportTransactionDetails(int transactoionIndex = 1)
        {
            try
            {
                var prompt = transactionContentService.TransactionReportCardsetsTransactions(transactoionIndex, cashRegisterNumber);
                var msg = transactionContentService.PrepareMessage(prompt);
                string response = await tcpCommunicationService.SendDataAsync(msg, _logger);
                return messageParseService.Create(response);
            }
            catch (Exception)
            {
                return new EServiceTerminalData()
                {
                    TransactionStatus = TransactionStatus.ApplicationInErrorState,
                    TransactionCompletionStatus = CompletionStatus.GenericError,
                    IsValid = false
                };
            }
        }
        /// <summary>
        /// Fetches the totals whose DailyReportData becomes the returned daily report.
        /// </summary>
        private async Task<EServiceTerminalData> TransactionReportTotalSummary()
        {
            try
            {
                var prompt = transactionContentService.TransactionReportTotalSummary(cashRegisterNumber);
                var msg = transactionContentService.PrepareMessage(prompt);
                string response = await tcpCommunicationService.SendDataAsync(msg, _logger);
                return messageParseService.Create(response);
            }
            catch (Exception)
            {
                return new EServiceTerminalData()
                {
                    TransactionStatus = TransactionStatus.ApplicationInErrorState,
                    TransactionCompletionStatus = CompletionStatus.GenericError,
                    IsValid = false
                };
            }
        }
        /// <summary>
        /// Sends the signature verification answer for the given prompt sequence number.
        /// WaitForTransactionEnd ignores the reply and relies on the next status poll.
        /// </summary>
        private async Task<EServiceTerminalData> DataInput(int sequencePromptNumber, bool isSignWeryfied)
        {
            try
            {
                string prompt = transactionContentService.DataInput(sequencePromptNumber, isSignWeryfied, cashRegisterNumber);
                var msg = transactionContentService.PrepareMessage(prompt);
                string response = await tcpCommunicationService.SendDataAsync(msg, _logger);
                return messageParseService.Create(response);
            }
            catch (Exception)
            {
                return new EServiceTerminalData()
                {
                    TransactionStatus = TransactionStatus.ApplicationInErrorState,
                    TransactionCompletionStatus = CompletionStatus.GenericError,
                    IsValid = false
                };
            }
        }
        /// <summary>
        /// Unlike SendTransactionAsync and Refund, every exception is turned into false, including
        /// TerminalIsInInvalidStateException. Success depends only on the completion status, not on
        /// IsValid.
        /// </summary>
        public async Task<bool> ReconciliationAsync()
        {
            try
            {
                await PrepareTerminal();
                var status = await ReadStatus();
                if (status.TransactionStatus != TransactionStatus.Ready)
                    throw new TerminalIsInInvalidStateException($"Terminal nie jest gotowy na przyjęcie statusu jego status to {status.TransactionStatus} a wymagany jest status 'Ready'");

                var prompt = transactionContentService.Reconciliation(cashRegisterNumber);
                var msg = transactionContentService.PrepareMessage(prompt);
                string response = await tcpCommunicationService.SendDataAsync(msg, _logger);
                var terminaldata = messageParseService.Create(response);
                return terminaldata.TransactionCompletionStatus == CompletionStatus.Successful;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Sends a TransactionBeginning request of type Refund with no payment title, after the
        /// same clearing and Ready check as a sale. As in SendTransactionAsync, only
        /// TimeoutException is caught and mapped to false.
        /// </summary>
        public async Task<bool> Refund(decimal value,
            string currency = "PLN",
            string requestServiceId = default,
            string transactionId = default,
            bool isFiscalServerUsed = false,
            string posData = default)
        {
            try
            {
                await PrepareTerminal();
                var status = await ReadStatus();
                if (status.TransactionStatus != TransactionStatus.Ready)
                    throw new TerminalIsInInvalidStateException($"Terminal nie jest gotowy na przyjęcie statusu jego status to {status.TransactionStatus} a wymagany jest status 'Ready'");

                var prompt = transactionContentService.PrepareTransaction(JobIdentifier.TransactionBeginning, TransactionType.Refund, value, cashRegisterNumber, null);
                var msg = transactionContentService.PrepareMessage(prompt);
                string response = await tcpCommunicationService.SendDataAsync(msg, _logger);
                var terminaldata = messageParseService.Create(response);
                return terminaldata.TransactionCompletionStatus == CompletionStatus.Successful && terminaldata.IsValid;
            }
            catch (TimeoutException tex)
            {
                string operationName = Enum.GetName(typeof(TransactionType), transactionType);
                _logger.LogDebug("Timeout " + operationName.ToLower() + ": " + tex.Message);
                return false;
            }
        }
        /// <summary>
        /// Maps the abstraction's transaction types one to one onto eService types; for example,
        /// Sale becomes Purchase and Test becomes ConnectionTest. Any value without a case throws
        /// NotSupportedException.
        /// </summary>
        private TransactionType GetTransactionType(Abstractions.Enums.enumTransactionType type)
        {
            switch (type)
            {
                case Abstractions.Enums.enumTransactionType.Sale: return TransactionType.Purchase;
                case Abstractions.Enums.enumTransactionType.Authorization: return TransactionType.Preauthorization;
                case Abstractions.Enums.enumTransactionType.Completion: return TransactionType.Completion;
                case Abstractions.Enums.enumTransactionType.Refund: return TransactionType.Refund;
                case Abstractions.Enums.enumTransactionType.Cashback: return TransactionType.Cashback;
                case Abstractions.Enums.enumTransactionType.Reversal: return TransactionType.Reversal;
                case Abstractions.Enums.enumTransactionType.Reconciliation: return TransactionType.Reconciliation;
                case Abstractions.Enums.enumTransactionType.Test: return TransactionType.ConnectionTest;
                case Abstractions.Enums.enumTransactionType.TrueTokenRequest: return TransactionType.ConnectionToTMS;
                case Abstractions.Enums.enumTransactionType.GiftCard_Activation: return TransactionType.GiftcardActivation;
                case Abstractions.Enums.enumTransactionType.GiftCard_Balance: return TransactionType.GiftcardBalanceCheck;
                case Abstractions.Enums.enumTransactionType.GiftCard_Topup: return TransactionType.GiftcardTopup;
                case Abstractions.Enums.enumTransactionType.AuthorizationCancel: return TransactionType.PreauthorizationCancel;
                case Abstractions.Enums.enumTransactionType.ExecuteFunction: return TransactionType.ExecuteFunction;
                case Abstractions.Enums.enumTransactionType.IncrementalAuthorization: return TransactionType.IncrementalAuthorization;
                case Abstractions.Enums.enumTransactionType.ReversalTransaction: return TransactionType.ReversalTransaction;
                case Abstractions.Enums.enumTransactionType.LastTransactionData: return TransactionType.LastTransactionData;
                default:
                    throw new NotSupportedException("Wybrana operacja nie jest dostępna na termialu eService");
            }
        }
        #region Private
        /// <summary>
        /// Never throws. An empty reply or a reply of one character becomes WrongTerminalStatus,
        /// and any other failure becomes GenericError. Both carry Command StatusRead and IsValid
        /// false. WaitForTransactionEnd treats WrongTerminalStatus as a signal to force the
        /// transaction end.
        /// </summary>
        private async Task<EServiceTerminalData> ReadStatus()
        {
            try
            {
                var prompt = transactionContentService.TerminalStatusRead(cashRegisterNumber);
                var msg = transactionContentService.PrepareMessage(prompt);
                string response = await tcpCommunicationService.SendDataAsync(msg, _logger);
                if (string.IsNullOrEmpty(response) || response.Length <= 1)
                    throw new WrongStatusException();
                return messageParseService.Create(response);
            }
            catch (WrongStatusException)
            {
                return new EServiceTerminalData()
                {
                    Command = JobIdentifier.StatusRead,
                    TransactionStatus = TransactionStatus.ApplicationInErrorState,
                    TransactionCompletionStatus = CompletionStatus.WrongTerminalStatus,
                    IsValid = false
                };
            }
            catch (Exception)
            {
                return new EServiceTerminalData()
                {
                    Command = JobIdentifier.StatusRead,
                    TransactionStatus = TransactionStatus.ApplicationInErrorState,
                    TransactionCompletionStatus = CompletionStatus.GenericError,
                    IsValid = false
                };
            }
        }
        /// <summary>
        /// Leaves a Ready terminal alone. In WaitTrEnd it first fetches the transaction end and
        /// rereads the status. In BatchCompleted it reads every batch record, sends the batch
        /// summary and rereads the status, repeating until the terminal is Ready or a batch read
        /// fails. Any other non-Ready state is left as is, and the caller's own Ready check then
        /// throws.
        /// </summary>
        private async Task PrepareTerminal()
        {
            var status = await this.ReadStatus();
            if (status.TransactionStatus != TransactionStatus.Ready)
            {
                EServiceTerminalData batcheData = null;
                if (status.TransactionStatus == TransactionStatus.WaitTrEnd)
                {
                    batcheData = await this.TransactionEnd();
                    status = await this.ReadStatus();
                }
                if (status.TransactionStatus == TransactionStatus.BatchCompleted)
                {
                    int transactionIndex;
                    do
                    {
                        // The index restarts at 1 on each pass, so every repeat rereads the batch
                        // from its first record.
                        transactionIndex = 1;
                        do
                        {
                            batcheData = await this.ReadBatchData(transactionIndex++);
                        } while (batcheData.TransactionCompletionStatus != CompletionStatus.RequestedDataNotAvailable && batcheData.TransactionCompletionStatus != CompletionStatus.GenericError);
                        await this.BatchSummary();
                        status = await this.ReadStatus();
                    } while (status.TransactionStatus != TransactionStatus.Ready && batcheData.TransactionCompletionStatus != CompletionStatus.GenericError);
                }
            }
        }
        #region IDisposable
        /// <summary>
        /// Guards Dispose(bool) so the token source is released at most once.
        /// </summary>
        private bool _disposed = false;
        /// <summary>
        /// The finalizer path passes false, so it releases no managed objects.
        /// </summary>
        ~EServiceTerminalConnection()
        {
            Dispose(false);
        }
        public void Dispose()
        {
            _disposed = false;
            Dispose(true);
            // Stops the finalizer from running again for an object that has already been disposed
            // explicitly.
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// The token source is disposed only when disposing is true, because during finalization
        /// other managed objects may already have been collected.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            if (disposing && tokenSource != null)
            {
                tokenSource.Dispose();
                tokenSource = null;
            }

            _disposed = true;
        }
        #endregion
        /// <summary>
        /// Null until InitializeAsync stores it. Every prompt built in this class includes it.
        /// </summary>
        private string cashRegisterNumber;
        private int? incomingPort;
        /// <summary>
        /// Holds the eService type of the latest SendTransactionAsync. Both timeout handlers read
        /// it to name the operation in their log lines.
        /// </summary>
        private TransactionType transactionType;
        #region Status
        /// <summary>
        /// Turns a terminal reply into an intermediate progress status. isWaitSign takes precedence
        /// over the reply's own status, and isTrEnd matters only when the reply shows Ready. Any
        /// state without a branch, such as Ready without isTrEnd, reports
        /// UnfinedIntermediateStatus.
        /// </summary>
        private static void EvalProgress(EServiceTerminalData terminalData, IProgress<TransactionIntermediateStatusMessage> progress, bool isWaitSign = false, bool isTrEnd = false)
        {
            var status = TransactionIntermediateStatus.UnfinedIntermediateStatus;
            string statusMsg = string.Empty;
            if (isWaitSign)
            {
                status = TransactionIntermediateStatus.SignResult;
                statusMsg = terminalData.AdditionaTransactionData?.PropmtText;
            }
            else if (terminalData.TransactionStatus == TransactionStatus.WaitCard)
            {
                status = TransactionIntermediateStatus.ReadCardData;
                statusMsg = terminalData.AdditionaTransactionData?.PropmtText;
            }
            else if (terminalData.TransactionStatus == TransactionStatus.WaitPIN)
            {
                status = TransactionIntermediateStatus.CardPin;
                statusMsg = terminalData.AdditionaTransactionData?.PropmtText;
            }
            else if (terminalData.TransactionStatus == TransactionStatus.WaitAction)
            {
                // Both WaitAction and the currency prompts in the InProgress branch map to
                // PartlyFinedIntermediateStatus.
                status = TransactionIntermediateStatus.PartlyFinedIntermediateStatus;
                statusMsg = terminalData.AdditionaTransactionData?.PropmtText;
            }
            else if (terminalData.TransactionStatus == TransactionStatus.InProgress)
            {
                //Wczytywanie danych z terminala
                if ("Drukowanie...".Equals(terminalData.AdditionaTransactionData?.PropmtText))
                {
                    // The prompt texts are compared exactly and case-sensitively. A reply showing
                    // "Drukowanie..." yields PrintingResult, and any other InProgress prompt
                    // yields ReaddingCardData.
                    status = TransactionIntermediateStatus.PrintingResult;
                    statusMsg = terminalData.AdditionaTransactionData?.PropmtText;
                }
                else if ("Czekamy na Wybór Waluty".Equals(terminalData.AdditionaTransactionData?.PropmtText) ||
                    "Czekamy na Kurs Wymiany".Equals(terminalData.AdditionaTransactionData?.PropmtText))
                {
                    status = TransactionIntermediateStatus.PartlyFinedIntermediateStatus;
                    statusMsg = terminalData.AdditionaTransactionData?.PropmtText;
                }
                else
                {
                    status = TransactionIntermediateStatus.ReaddingCardData;
                    statusMsg = terminalData.AdditionaTransactionData?.PropmtText;
                }
            }
            else if (terminalData.TransactionStatus == TransactionStatus.WaitHost)
            {
                status = TransactionIntermediateStatus.ConnectingToTheAcquirer;
                statusMsg = terminalData.AdditionaTransactionData?.PropmtText;
            }
            else if (terminalData.TransactionStatus == TransactionStatus.WaitAuthCode)
            {
                // WaitAuthCode is reported with the same status as ordinary card reading.
                status = TransactionIntermediateStatus.ReaddingCardData;
                statusMsg = terminalData.AdditionaTransactionData?.PropmtText;
            }
            else if (terminalData.TransactionStatus == TransactionStatus.WaitNoCard)
            {
                status = TransactionIntermediateStatus.RemoveCardData;
                statusMsg = terminalData.AdditionaTransactionData?.PropmtText;
            }
            else if (terminalData.TransactionStatus == TransactionStatus.WaitCopy)
            {
                status = TransactionIntermediateStatus.ConfirmPrinting;
                statusMsg = terminalData.AdditionaTransactionData?.PropmtText;
            }
            else if (terminalData.TransactionStatus == TransactionStatus.Ready && isTrEnd)
            {
                // Reached from WaitForTransactionEnd when a TransactionEnd reply comes back Ready
                // on the WaitTrEnd or forced-end path.
                status = TransactionIntermediateStatus.TransactionFinalizing;
                statusMsg = terminalData.AdditionaTransactionData?.PropmtText;
            }

            // Only the status and the raw reply are sent, and nothing is reported when progress is
            // null.
            progress?.Report(new TransactionIntermediateStatusMessage()
            {
                RawData = terminalData,
                Status = status
            });
        }
        #endregion
        #endregion
    }
}
