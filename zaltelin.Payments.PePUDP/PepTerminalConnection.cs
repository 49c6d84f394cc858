/*
 * Drives a payment terminal over UDP. InitializeAsync binds a local receive socket, then
 * broadcasts a binding datagram carrying that socket's address and port, an exclusive-access flag
 * and the 8-digit terminal ID. The terminal's address is taken from a reply whose first byte is
 * ConstFlgs.OK. After the first successful binding, a background loop reads datagrams on the
 * receive socket, answers each with ACK or NAK, and raises MessageReceived plus a private
 * transaction-end event that WaitForTransactionEnd polls on. Each command is sent through a
 * short-lived factory client and blocks up to ten seconds for a one-byte acknowledgement, so
 * InitializeAsync must run first to create clientFactory and learn TerminalAddress.
 */
using zaltelin.Payments.Abstractions.Enums;
using zaltelin.Payments.Abstractions.Interfaces;
using zaltelin.Payments.Abstractions.Models;
using zaltelin.Payments.PePUDP.Enums;
using zaltelin.Payments.PePUDP.Exceptions;
using zaltelin.Payments.PePUDP.Services;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using PepTerminalData = zaltelin.PoC.PePPOS.Models.PepTerminalData;

namespace zaltelin.Payments.PePUDP
{
    public class PepTerminalConnection : ITerminalConnection, IDisposable
    {
        private readonly IPepTransactionContentService _transactionContentService;
        private readonly PepMessageParseService _messageParseService;
        private readonly ILogger _logger;
        /// <summary>
        /// Created in InitializeAsync from the local interface; every command method builds its
        /// client from it, so it is null until initialization has run.
        /// </summary>
        private UdpClientFactory clientFactory;

        /// <summary>
        /// Turns TerminalID into the eight ASCII bytes appended to the init and close datagrams.
        /// </summary>
        private ASCIIEncoding asciiEncoding;

        /// <summary>
        /// Receive socket bound in InitializeAsync; the background loop reads terminal messages
        /// from it and sends its ACK/NAK replies through it. CloseAsync and Dispose close it and
        /// set it to null.
        /// </summary>
        private UdpClient? inUdpClient = null;
        /// <summary>
        /// Local endpoint of the receive socket; while null, InitializeAsync creates a new socket,
        /// and its address is written into the init datagram.
        /// </summary>
        private IPEndPoint? inEndpoint;
        /// <summary>
        /// Actual bound port, which is chosen by the OS when no port was requested; written
        /// big-endian into the init datagram.
        /// </summary>
        private int inEndpointPort;

        public string TerminalID { get; private set; } = string.Empty;
        /// <summary>
        /// Learned from the sender of the first successful init reply and used both as the command
        /// destination and as the filter for incoming datagrams.
        /// </summary>
        public IPAddress? TerminalAddress { get; private set; }

        /// <summary>
        /// Stops the background receive loop; a new one is created each time the loop is started.
        /// </summary>
        private CancellationTokenSource? tokenSource;
        public ConnectionState State { get; private set; } = ConnectionState.Closed;

        /// <summary>
        /// Last type mapped by SendTransactionAsync, kept in a field so its timeout handler can
        /// name the operation.
        /// </summary>
        private TransactionType transactionType;
        private bool _disposed;
        /// <summary>
        /// Upper bound for each blocking wait on an acknowledgement or init reply.
        /// </summary>
        private readonly TimeSpan ackTimeout = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Raised by the receive loop for each valid datagram from the terminal's address, after
        /// the transaction-end event when both apply.
        /// </summary>
        public event IncomingMessageDelegate? MessageReceived;
        /// <summary>
        /// Raised only for valid messages in the TransactionEnd phase; private, so
        /// WaitForTransactionEnd is its only subscriber.
        /// </summary>
        private event PaymentStateRequested? TransactionEndRequested;
        private delegate void PaymentStateRequested(PepTerminalData data);

        /// <summary>
        /// Only stores the services and creates the encoder; no socket is opened until
        /// InitializeAsync.
        /// </summary>
        public PepTerminalConnection(IPepTransactionContentService transactionContentService, PepMessageParseService messageParseService, ILogger logger)
        {
            _transactionContentService = transactionContentService;
            _messageParseService = messageParseService;
            _logger = logger;
            asciiEncoding = new ASCIIEncoding();
        }

        /// <summary>
        /// Inicjalizacja nowego połączenia z terminalem
        /// </summary>
        /// <param name="localInterface">Interfejs przez który wykonywana jest komunikacja</param>
        /// <param name="terminalID">Numer identyfikujący, musi składać się z 8 cyfr</param>
        /// <param name="inclusiveAccess">Wywłaszczenie terminala w sieci. Jeżeli flaga jest ustawiona to inne połączenia nie są akceptowane</param>
        /// <param name="inPort">port na którym nasłuchują pakiety zwrotne, port 50000 jest wymagany w miare możliwości</param>
        public async Task<bool> InitializeAsync(IPAddress localInterface, string terminalID, bool inclusiveAccess = true, int? inPort = null, IProgress<string>? progress = null)
        {
            try
            {
                
                // Only a Closed connection may be initialized; a call while Connecting or Open
                // throws, and the catch below then sets State to Closed and rethrows.
                if (State != ConnectionState.Closed)
                    throw new AlreadyInitializedException();

                if (localInterface == null)
                    throw new ArgumentNullException(nameof(localInterface));
                // The factory is created before the ID is validated, so it is replaced even when
                // the ID check then throws.
                clientFactory = new UdpClientFactory(localInterface);

                if (terminalID == null)
                    throw new ArgumentNullException(nameof(terminalID));

                // For example "12345678" passes, while "1234567" (seven characters) or "1234567A"
                // throws ArgumentException.
                if (terminalID.Length != 8 || terminalID.Any(x => char.IsDigit(x) == false))
                    throw new ArgumentException("Identyfikator terminala powinien mieć 8 znaków i zawierać jedynie cyfry");


                // A socket is created only when none exists; CloseAsync and Dispose null
                // inEndpoint, so a later initialization binds a fresh one.
                if (inEndpoint == null)
                {
                    // A null inPort becomes port 0, which lets the OS pick a free port.
                    IPEndPoint ipEP = new IPEndPoint(localInterface, inPort ?? 0);

                    try
                    {
                        inUdpClient = new UdpClient(ipEP);
                    }
                    catch (SocketException ex) when (inPort.HasValue && ex.SocketErrorCode == SocketError.AddressAlreadyInUse)
                    {
                        // Only a requested port is mapped to PortAlreadyInUseException; other
                        // socket errors propagate unchanged.
                        throw new PortAlreadyInUseException($"Port {inPort.Value} jest już zajęty");
                    }

                    // Reading the bound endpoint back gives the real port, which the terminal must
                    // be told even when the OS chose it.
                    inEndpoint = (IPEndPoint)inUdpClient.Client.LocalEndPoint;
                    inEndpointPort = inEndpoint.Port;
                    if (!inPort.HasValue)
                    {
                        progress?.Report($"Nie podano portu przychodzącego, system wybrał {inEndpointPort}");
                        _logger.LogDebug($"Nie podano portu przychodzącego, system wybrał {inEndpointPort}");
                    }

                }

                // State stays Connecting during the handshake; SendInitPackageAsync sets Open or
                // Closed itself, and the result is applied again after it returns.
                State = ConnectionState.Connecting;

                progress?.Report("Próba powiązania temrinala o TID " + terminalID);
                _logger.LogDebug("Próba powiązania temrinala o TID " + terminalID);
                // Must be set before SendInitPackageAsync, which copies TerminalID into the
                // datagram.
                TerminalID = terminalID;

                var result = await SendInitPackageAsync(inclusiveAccess, progress);

                State = result ? ConnectionState.Open : ConnectionState.Closed;

                return result;
            }
            catch (Exception ex)
            {
                // Argument errors, port conflicts and the already-initialized case all end here:
                // logged, State forced to Closed, exception rethrown to the caller.
                _logger.LogError(ex, "Błąd podczas inicjalizacji połączenia");
                State = ConnectionState.Closed;
                throw;
            }
        }





        /// <summary>
        /// Wysylanie pakietu inicjalizacyjnego (ports: 21 => 5000)
        /// </summary>
        /// <param name="inclusiveAccess">Wywłaszczenie połączenia na terminalu. Jeśli flaga jest ustawiona to inne połączenia nie są przyjmowane</param>
        public async Task<bool> SendInitPackageAsync(bool inclusiveAccess = true, IProgress<string>? progress = null)
        {
            try
            {
                // Layout: '?' marker, receive address bytes, two port bytes high byte first, one
                // access flag byte, then the eight ASCII ID bytes; 16 bytes for an IPv4 interface.
                List<byte> datagram = new List<byte>();
                datagram.Add(Convert.ToByte('?'));
                // GetAddressBytes yields 4 bytes for IPv4 and 16 for IPv6, so the datagram length
                // follows the address family.
                datagram.AddRange(inEndpoint!.Address.GetAddressBytes());
                var portBytes = BitConverter.GetBytes((UInt16)inEndpointPort);
                // BitConverter gives host byte order; on a little-endian host port 50000 (0xC350)
                // yields [0x50, 0xC3], and the swap writes 0xC3, 0x50.
                datagram.AddRange(new byte[] { portBytes[1], portBytes[0] });

                // Per the parameter docs, 0x80 asks for exclusive access to the terminal and 0x00
                // leaves it shared.
                if (inclusiveAccess)
                    datagram.Add(0x80);
                else
                    datagram.Add(0x00);
                datagram.AddRange(asciiEncoding.GetBytes(TerminalID));

                // Logs each byte as a decimal number separated by spaces.
                _logger.LogDebug($"SendInitPackageAsync, Datagram: [{string.Join(" ", datagram)}]");

                // A separate management client is used for the handshake and disposed when the
                // block ends.
                using (UdpClient manageUdpClient = clientFactory.CreateManagementClient())
                {
                    // The terminal's address is not known yet, so the datagram is broadcast to
                    // port 5000 on the local network.
                    await manageUdpClient.SendAsync(datagram.ToArray(), datagram.ToArray().Length, new IPEndPoint(IPAddress.Broadcast, 5000));

                    // Blocks this thread up to ackTimeout; a missing reply throws
                    // TimeoutException, which the catch below turns into false.
                    UdpReceiveResult receivedResult = ReceiveAsyncWithTimeout(manageUdpClient, ackTimeout);

                    // Only the first byte of the first reply is checked.
                    if (receivedResult.Buffer != null && receivedResult.Buffer.Length > 0 && receivedResult.Buffer[0] == ConstFlgs.OK)
                    {
                        // The first binding records the sender address and starts the receive
                        // loop; a re-binding with a known address only sets Open, so the loop is
                        // not started twice.
                        if (TerminalAddress == null)
                        {
                            IPEndPoint from = receivedResult.RemoteEndPoint;
                            TerminalAddress = from.Address;
                            progress?.Report($"Pomyślnie powiązano z terminalem o ID {TerminalID} działającym na adresie IP {from.Address}");
                            _logger.LogDebug($"Pomyślnie powiązano z terminalem o ID {TerminalID} działającym na adresie IP {from.Address}");
                            tokenSource = new CancellationTokenSource();
                            // Started without awaiting; the loop runs until tokenSource is
                            // canceled.
                            handleIncomingConnections(tokenSource.Token, progress);
                            State = ConnectionState.Open;
                            return true;
                        } else
                        {
                            State = ConnectionState.Open;
                            return true;
                        }
                    }
                    // Reached when the reply is empty or its first byte is not OK.
                    progress?.Report("Nie udało się powiązać terminala o ID " + TerminalID);
                    _logger.LogDebug("Nie udało się powiązać terminala o ID " + TerminalID);
                    State = ConnectionState.Closed;
                    return false;
                }
            }
            catch (TimeoutException)
            {
                // No reply within ackTimeout: false without touching State; InitializeAsync then
                // sets Closed from the result.
                return false;
            }
            catch (Exception ex)
            {
                // Any other failure is logged and reported as false, so InitializeAsync treats it
                // as a failed binding rather than an exception.
                _logger.LogError(ex, "Błąd podczas inicjacji połączenia");
                return false;
            }
        }


        /// <summary>
        /// Wysylanie pakietu CLEAR będące żądaniem zwolnienia wywłaszcznia terminala z UDP (ports: 21 => 5000)
        /// </summary>
        public async Task CloseAsync(string? serviceId = null, IProgress<string>? progress = null)
        {
            try
            {
                List<byte> datagram = new List<byte>();
               
                // Layout: '.' marker, seven zero bytes in the positions the init datagram uses for
                // address, port and flag, then the eight ASCII ID bytes, 16 bytes in all.
                datagram.Add(Convert.ToByte('.'));
                datagram.AddRange(Enumerable.Range(0, 7).Select(x => (byte)0x00));
                datagram.AddRange(asciiEncoding.GetBytes(TerminalID));

                // If no terminal was bound, building this endpoint throws; the bare catch swallows
                // that and the finally block still tears down.
                _logger.LogDebug($"CloseAsync, Datagram: [{string.Join(" ", datagram)}], Endpoint: [{new IPEndPoint(TerminalAddress!, 5000)}] ");

                using (UdpClient client = clientFactory.CreateManagementClient())
                {
                    // Sent directly to the terminal's port 5000 rather than broadcast, since its
                    // address is known by now.
                    await client.SendAsync(datagram.ToArray(), datagram.ToArray().Length, new IPEndPoint(TerminalAddress!, 5000));

                    // Blocks up to ackTimeout; a TimeoutException is swallowed by the catch below,
                    // and the ack outcome is only reported, never returned.
                    if (IsAckData(client))
                    {
                        progress?.Report("Zwolniono wywłaszczenie terminala");
                        _logger.LogDebug("Zwolniono wywłaszczenie terminala");
                    }
                    else
                    {
                        progress?.Report("Zwolnienie wywłaszczenie terminala nie powiodło się");
                        _logger.LogDebug("Zwolnienie wywłaszczenie terminala nie powiodło się");
                    }
                }
            }
            catch
            {
                //nie istotne, niczego nie zwalniamy
            }
            finally
            {
                // Canceling first means the loop exits when its pending receive ends, which
                // happens once the socket below is closed.
                tokenSource?.Cancel();
                if (inUdpClient != null)
                {
                    inUdpClient.Close();
                    inUdpClient.Dispose();
                    inUdpClient = null;
                }

                if (tokenSource != null)
                {
                    tokenSource.Dispose();
                    tokenSource = null;
                }

                // Clearing these lets the next InitializeAsync bind a new socket and, with
                // TerminalAddress null, start a new receive loop.
                TerminalAddress = null;
                inEndpoint = null;
                State = ConnectionState.Closed;
            }

        }

        /// <summary>
        /// Wyslanie pakietu transakcyjnego UDP (ports: 22 => 5001)
        /// </summary>
        /// <param name="type">Typ transakcji</param>
        /// <param name="value">Wartość transakcji</param>
        /// <param name="transactionId">Unikatowy identyfikator transakcji</param>
        /// <param name="operatorCode">Kod operatora - w przypadku gdy wynosi 0 - nie podaje się tego numeru w wiadomości.</param>
        /// <param name="paymentTitle">Dodatkowy opis transakcji</param>
        /// <param name="STANNumber">Numer seryjny transakcji (STAN), jeżeli nie jest podany STAN jest pobierany przez terminal z jego numeratora</param>
        /// <param name="posData">POS-owe dane do transakcji</param>
        public async Task<bool> SendTransactionAsync(enumTransactionType type, decimal value, string? transactionId = null,
                                        int? operatorCode = null, string? paymentTitle = null, int? STANNumber = null, string? posData = null, string? requestServiceId = null, bool isBlikPayment = false, bool isFiscalServerUsed = false)
        {
            // Only TimeoutException is caught; other exceptions, including NotSupportedException
            // from GetTransactionType, reach the caller.
            try
            {
               
                // A new out client aimed at the terminal is created per call and disposed after
                // the ack wait.
                using (UdpClient outUdpClient = clientFactory.CreateOutClient(TerminalAddress))
                {
                    transactionType = GetTransactionType(type);
                    var content = _transactionContentService.PrepareContent(transactionType, value, transactionId, operatorCode, paymentTitle, STANNumber, posData);


                    // The label is only for the debug log; LastTransactionReport has no case, so
                    // its log line starts with empty text.
                    string typeName = string.Empty;
                    switch (transactionType)
                    {
                        case TransactionType.Sell:
                            typeName = $"Sprzedaż, MSG: [{content}]";
                            break;
                        case TransactionType.Invalidation:
                            typeName = $"Unieważnienie, MSG: [{content}]";
                            break;
                        case TransactionType.Return:
                            typeName = $"Zwrot, MSG: [{content}]";
                            break;
                        case TransactionType.CloseDay:
                            typeName = $"Zamknięcie dnia, MSG: [{content}]";
                            break;
                    }

                    _logger.LogDebug($"{typeName}, Klient: [{outUdpClient.Client}] ");
                    

                    // PrepareMessage turns the content into the bytes actually sent.
                    var transactionMessage = _transactionContentService.PrepareMessage(content);
                    await outUdpClient.SendAsync(transactionMessage, transactionMessage.Length);
                    // True on an ACK, false on any other reply; with no reply IsAckData sets State
                    // to Closed and throws, which the catch turns into false.
                    return IsAckData(outUdpClient);
                }
            }
            catch (TimeoutException ex)
            {
                // For a Sell this logs "Timeout sell: " followed by the exception message.
                var typeName = Enum.GetName(typeof(TransactionType), transactionType);
                _logger.LogDebug($"Timeout {typeName.ToLower()}: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Always throws; a last-transaction report can still be requested via SendTransactionAsync
        /// with enumTransactionType.CheckLastPayment.
        /// </summary>
        public Task<ITerminalData> CheckLastPaymentStatus(string? requestServiceId = null, bool isFiscalServerUsed = false, IProgress<string>? progress = null)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Test połączenia pomiędzy dostarczycielem usługi a terminalem za pomocą UDP
        /// </summary>
        public async Task<bool> TestConnectionAsync(string? serviceId = null)
        {
            try
            {
                
                // Same send-and-wait pattern as the transaction commands, using the test content
                // from the service.
                using (UdpClient outUdpClient = clientFactory.CreateOutClient(TerminalAddress))
                {
                    var content = _transactionContentService.PrepareTest();
                    _logger.LogDebug($"Test, MSG: [{content}], Klient: [{outUdpClient.Client}] ");

                    var transactionMessage = _transactionContentService.PrepareMessage(content);
                    await outUdpClient.SendAsync(transactionMessage, transactionMessage.Length);
                    var result = IsAckData(outUdpClient);
                    // An ACK marks the connection Open; a non-ACK reply returns false and leaves
                    // State unchanged, while a timeout sets Closed.
                    if (result)
                        State = ConnectionState.Open;
                    return result;
                }
            }
            catch (TimeoutException)
            {
                State = ConnectionState.Closed;
                _logger.LogDebug("Timeout testu");
                return false;
            }
        }

        /// <summary>
        /// Anulowanie bieżącej transakcji (ports: 22 => 5001)
        /// </summary>
        public async Task<bool> CancelSellAsync(string? serviceId = null)
        {
            try
            {
              
                // Sends the cancel command and reports whether its immediate reply is an ACK; a
                // timeout yields false.
                using (UdpClient outUdpClient = clientFactory.CreateOutClient(TerminalAddress))
                {
                    var content = _transactionContentService.PrepareTransactionCancel();
                    var transactionMessage = _transactionContentService.PrepareMessage(content);
                    await outUdpClient.SendAsync(transactionMessage, transactionMessage.Length);
                    return IsAckData(outUdpClient);
                }
            }
            catch (TimeoutException)
            {
                return false;
            }
        }

        /// <summary>
        /// Unlike the other commands there is no try block, so a missing acknowledgement reaches
        /// the caller as TimeoutException.
        /// </summary>
        [Obsolete("Na testowanym terminalu to nie działa")]
        public async Task<bool> ReadMifareAsync(int sector = 10, MifareKey mifareKey = MifareKey.KeyA, string sectorKey = "FFFFFFFFFFFF")
        {
           
            using (UdpClient outUdpClient = clientFactory.CreateOutClient(TerminalAddress))
            {
                var content = _transactionContentService.PrepareMifareCardRead(sector, mifareKey, sectorKey);

                var transactionMessage = _transactionContentService.PrepareMessage(content);
                await outUdpClient.SendAsync(transactionMessage, transactionMessage.Length);
                return IsAckData(outUdpClient);
            }
        }

        /// <summary>
        /// Wykonanie zwrotu - zwykłego, poprzez podanie wartości zwrotu
        /// </summary>
        /// <param name="value">Wartość w groszach</param>
        /// <param name="currency">Waluta, ewentualnie kod waluty, standardowo PLN.</param>
        /// <param name="requestServiceId">ID usługi, nie ma znaczenia</param>
        /// <param name="transactionId">ID transakcji, jeżeli nie jest podany jest tworzony nowy</param>
        /// <param name="isFiscalServerUsed">Czy potwierdzenie drukuje drukarka fiskalna (PeP-U tego nie rozróżnia)</param>
        /// <param name="posData">dane osoby dokonującej zwrotu</param>
        /// <returns></returns>
        public async Task<bool> Refund(decimal value, string currency = "PLN", string? requestServiceId = null, string? transactionId = null, bool isFiscalServerUsed = false, string? posData = null)
        {
            
            try
            {
                using (UdpClient outUdpClient = clientFactory.CreateOutClient(TerminalAddress))
                {
                    // Builds Return content from value, transactionId and POS data only; the named
                    // argument skips the operator code, title and STAN parameters.
                    var content = _transactionContentService.PrepareContent(TransactionType.Return, value, transactionId, POSData: posData);
                    _logger.LogDebug($"Zwrot, MSG: [{content}], Klient: [{outUdpClient.Client}] ");

                    var transactionMessage = _transactionContentService.PrepareMessage(content);
                    await outUdpClient.SendAsync(transactionMessage, transactionMessage.Length);
                    return IsAckData(outUdpClient);
                }
            }
            catch (TimeoutException ex)
            {
                // Always names Return, independent of the transactionType field left by
                // SendTransactionAsync.
                var typeName = Enum.GetName(typeof(TransactionType), TransactionType.Return);
                _logger.LogDebug($"Timeout {typeName.ToLower()}: {ex.Message}");
                return false;
            }
        }

        #region Misc. methods

        /// <summary>
        /// Sprawdzenie czy otrzymano Ack w oczekiwanym czasie
        /// </summary>
        private bool IsAckData(UdpClient client)
        {
            //metoda nie jest awaited - musi oczekiwać 10 sekund dla braku danych - wykonywana jest w ramach wątku nadzędnego i na wynik blokuje inne metody
            var task = client.ReceiveAsync();
            // Wait blocks the calling thread instead of awaiting, so each command holds its thread
            // up to ackTimeout.
            task.Wait(ackTimeout);

            // When the receive has not finished in time, State becomes Closed and TimeoutException
            // is thrown; the pending receive ends when the caller disposes the client.
            if (task.IsCompleted)
            {
                var result = task.Result;
                // Only the first byte is compared with ACK; the rest of the datagram is ignored.
                if (result.Buffer != null && result.Buffer[0] == ConstFlgs.ACK)
                    return true;
                return false;
            }
            else
            {
                State = ConnectionState.Closed;
                throw new TimeoutException();
            }
        }

        /// <summary>
        /// Same blocking wait as IsAckData, but returns the full result so the caller can read the
        /// sender endpoint, and leaves State unchanged on timeout.
        /// </summary>
        private UdpReceiveResult ReceiveAsyncWithTimeout(UdpClient client, TimeSpan timeout)
        {
            //metoda nie jest awaited - musi oczekiwać 10 sekund dla braku danych - wykonywana jest w ramach wątku nadzędnego i na wynik blokuje inne metody
            var task = client.ReceiveAsync();
            task.Wait(timeout);
            if (task.IsCompleted)
            {
                return task.Result;
            }
            else
            {
                throw new TimeoutException();
            }
        }

        #region Cross thread communication


        //w celu przetwarzania odpowiedzi asynchronicznie uruchamiany jest wątek obsługujący odpowiedzi od terminala
        private void handleIncomingConnections(CancellationToken token, IProgress<string>? progress = null)
        {
            // Runs unawaited on the thread pool; each iteration catches its own exceptions so one
            // bad datagram cannot stop the loop, and the token is checked only between receives.
            _ = Task.Run(async () =>
            {
                while (!token.IsCancellationRequested)
                {
                    try
                    {
                        var result = await inUdpClient!.ReceiveAsync();
                        // Read once so both checks below use the same value even if CloseAsync
                        // clears the property meanwhile.
                        var terminalAddress = TerminalAddress;
                        // Datagrams from other hosts are dropped without a reply; once
                        // TerminalAddress is null every datagram is dropped.
                        if (terminalAddress == null || !result.RemoteEndPoint.Address.Equals(terminalAddress))
                        {
                            _logger.LogDebug($"Otrzymano pakiet z adresu {result.RemoteEndPoint.Address} innego niż adres terminala, pomijam");
                            continue;
                        }

                        // Single-byte datagrams are skipped without parsing or reply.
                        if (result.Buffer.Length == 1)
                        {
                            _logger.LogDebug("Otrzymano odpowiedź o długości 1, pomijam");
                            continue;
                        }

                        var data = _messageParseService.Create(result.Buffer);
                        _logger.LogDebug($"Otrzymano odpowiedź {data}");

                        if (data.IsValid)
                        {
                            // The end event fires before MessageReceived so WaitForTransactionEnd
                            // captures the final data; both run synchronously here, so slow
                            // subscribers delay the ACK below.
                            if (data.TransactionPhase == TransactionPhase.TransactionEnd)
                                TransactionEndRequested?.Invoke(data);
                            MessageReceived?.Invoke(data);
                            await processValidData(result);
                        }
                        else
                        {
                            // A datagram that does not parse as valid is answered with NAK.
                            await processInValidData(result);
                        }
                    }
                    catch (Exception e)
                    {
                        // Only the fixed text is logged; the exception message goes to progress.
                        _logger.LogError("Błąd przy przetwarzaniu odpowiedzi");
                        progress?.Report(e.Message);
                    }
                }
            });
        }

        private async Task processValidData(UdpReceiveResult result)
        {
            var msg = new byte[] { ConstFlgs.ACK };
            // The ACK goes from the receive socket back to the datagram's sender endpoint.
            await inUdpClient!.SendAsync(msg, msg.Length, result.RemoteEndPoint);
        }

        private async Task processInValidData(UdpReceiveResult result)
        {
            var msg = new byte[] { ConstFlgs.NAK };
            // The NAK goes back to the sender the same way.
            await inUdpClient!.SendAsync(msg, msg.Length, result.RemoteEndPoint);
        }

        #endregion
        #endregion







        /// <summary>
        /// Rozpoczęcie oczekiwania na zakończenie transakcji bądź przekroczenia czasu
        /// </summary>
        /// <param name="timeout">Wielkość czasu przez jaki oczekiwana jest odpowiedź</param>
        /// <param name="cancellationToken">Token na wypadek przerwania</param>
        public async Task<TransactionWaitStatus> WaitForTransactionEnd(TimeSpan timeout, IProgress<TransactionIntermediateStatusMessage>? progress = null, CancellationToken cancellationToken = default)
        {
            // Written from the receive loop through the local functions below and read by the
            // polling loop.
            bool transactionEnd = false;
            PepTerminalData? transactionEndData = null;

            // Branches are tested top to bottom and the first match wins; for example a
            // CardReading message reports TransactionWaitingForCard whatever its operation type,
            // and a message matching none reports Other.
            void onDataReceived(PepTerminalData terminalData)
            {
                TransactionIntermediateStatus status = TransactionIntermediateStatus.Other;
                if (terminalData.TransactionPhase == TransactionPhase.CardReading)
                    status = TransactionIntermediateStatus.TransactionWaitingForCard;
                else if (terminalData.TransactionPhase == TransactionPhase.CardAuthorization)
                    status = TransactionIntermediateStatus.TransactionChoosingPaymentMethod;
                else if (terminalData.OperationType == OperationType.ReportDataRecord)
                    status = TransactionIntermediateStatus.TransactionPrinting;
                else if (terminalData.TransactionPhase == TransactionPhase.ConnectionTry)
                    status = TransactionIntermediateStatus.ConnectingToProvider;
                else if (terminalData.OperationType == OperationType.CashierDialogue)
                    status = TransactionIntermediateStatus.CashierCardAuthorization;
                else if (terminalData.TransactionPhase == TransactionPhase.WaitingForCardRemove)
                    status = TransactionIntermediateStatus.RemoveCardQuestion;
                else if (terminalData.TransactionPhase == TransactionPhase.IsNull && terminalData.OperationType == OperationType.CashierDialogue)
                    status = TransactionIntermediateStatus.TransactionCashierMessage;
                else if (terminalData.TransactionPhase == TransactionPhase.IsNull && terminalData.OperationType == OperationType.CashierDialogueResult)
                    status = TransactionIntermediateStatus.IdenityConfirmationProcessed;

                // Reported for every valid message, the end message included, with the parsed data
                // attached.
                progress?.Report(new TransactionIntermediateStatusMessage() { RawData = terminalData, Status = status });
            }

            void transactionEndRequest(PepTerminalData data)
            {
                transactionEndData = data;
                transactionEnd = true;
            }

            try
            {
                // Handlers are attached only for the wait and removed in finally, so repeated
                // waits do not pile up subscribers.
                MessageReceived += onDataReceived;
                TransactionEndRequested += transactionEndRequest;
                _logger.LogDebug("Rozpoczęto oczekiwanie na zakończenie transakcji");

                Stopwatch stopwatch = Stopwatch.StartNew();

                // Polls every 100 ms without passing the token to Task.Delay, so the end message,
                // timeout and cancellation are each noticed at the next tick; a 60-second timeout
                // means at most about 600 iterations.
                while (!cancellationToken.IsCancellationRequested && stopwatch.Elapsed < timeout && !transactionEnd)
                {
                    await Task.Delay(100);
                }
                stopwatch.Stop();
                _logger.LogDebug($"Koniec oczekiwania na zakończenie transakcji, cancel {cancellationToken.IsCancellationRequested}, Pomyślnie {transactionEnd}");


                // Cancellation wins even if the end message arrived in the same tick.
                if (cancellationToken.IsCancellationRequested)
                {
                    return new TransactionWaitStatus
                    {
                        RawData = null,
                        Canceled = true,
                        TransactionCompleted = false,
                        TransactionCompletedCorectly = false
                    };
                }
                else
                {
                    // The phase check is already met because only TransactionEnd messages reach
                    // this field, so correctness depends on TransactionCompletionType.
                    if (transactionEndData != null)
                    {
                        return new TransactionWaitStatus
                        {
                            RawData = transactionEndData,
                            Canceled = false,
                            TransactionCompleted = transactionEnd,
                            TransactionCompletedCorectly = transactionEndData.TransactionPhase == TransactionPhase.TransactionEnd && transactionEndData.TransactionCompletionType == TransactionCompletionStatus.CompletedCorectly
                        };
                    }
                    else
                    {
                        // Timeout without an end message: nothing completed and RawData stays
                        // unset.
                        return new TransactionWaitStatus
                        {
                            Canceled = false,
                            TransactionCompleted = false,
                            TransactionCompletedCorectly = false
                        };
                    }
                }

            }
            finally
            {
                MessageReceived -= onDataReceived;
                TransactionEndRequested -= transactionEndRequest;
            }
        }



        public Task<IDailyReport> RetrieveDaylyReport(string? serviceId = null)
        {
            throw new NotSupportedException();
        }


        public Task<bool> ReconciliationAsync()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Values outside these five throw NotSupportedException, which SendTransactionAsync lets
        /// reach its caller.
        /// </summary>
        private TransactionType GetTransactionType(enumTransactionType type)
        {
            switch (type)
            {
                case enumTransactionType.Sell:
                    return TransactionType.Sell;
                case enumTransactionType.Invalidation:
                    return TransactionType.Invalidation;
                case enumTransactionType.Return:
                    return TransactionType.Return;
                case enumTransactionType.CloseDay:
                    return TransactionType.CloseDay;
                case enumTransactionType.CheckLastPayment:
                    return TransactionType.LastTransactionReport;
                default:
                    throw new NotSupportedException($"Wybrana operacja nie jest dostępna na termialu PeP-U");
            }
        }



        #region IDisposable


        /// <summary>
        /// The finalizer path only clears fields; sockets and the token source are touched only
        /// when disposing.
        /// </summary>
        ~PepTerminalConnection()
        {
            Dispose(false);
        }

        /// <summary>
        /// Dispose adter use
        /// </summary>
        public void Dispose()
        {
            _disposed = false;
            Dispose(true);
            // Cleanup has run, so the finalizer is not needed.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose adter use
        /// </summary>
        /// <param name="disposing">Perform managed objects dispose</param>
        protected virtual void Dispose(bool disposing)
        {
            // Makes repeated calls return without repeating the cleanup.
            if (_disposed)
                return;

            if (disposing)
            {
                // Mirrors the teardown in CloseAsync's finally block, but no release datagram is
                // sent to the terminal and State is not changed.
                tokenSource?.Cancel();
                if (inUdpClient != null)
                {
                    inUdpClient.Close();
                    inUdpClient.Dispose();
                    inUdpClient = null;
                }

                if (tokenSource != null)
                {
                    tokenSource.Dispose();
                    tokenSource = null;
                }

                MessageReceived -= null;
            }

            // Cleared on both the Dispose and finalizer paths.
            TerminalAddress = null;
            inEndpoint = null;

            _disposed = true;
        }
        #endregion
    }
}
