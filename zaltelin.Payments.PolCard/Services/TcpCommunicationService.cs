/*
 * Keeps one TCP connection to the terminal and moves length-prefixed messages over it.
 * InitializeAsync drops any earlier connection, then ConnectAsync binds the given local endpoint
 * and connects within 50 seconds, storing the client and stream only on success. Outgoing bytes
 * must already carry the 2-byte length prefix, and ReceiveMessageAsync reads that prefix and then
 * the body. Send and receive errors come back as false or null. The connection is closed only if
 * the fields still refer to the client or stream that call used.
 */
using zaltelin.Payments.Abstractions.Interfaces;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace zaltelin.Payments.PolCard.Services
{
    /// <summary>
    /// Serwis do komunikacji TCP z terminalem PolCard.
    /// </summary>
    public class TcpCommunicationService : ITcpCommunicationService, IDisposable
    {
        /// <summary>
        /// Set together by ConnectAsync and cleared together by Close. Null means no connection,
        /// which send and receive report as false or null.
        /// </summary>
        private NetworkStream stream;
        private TcpClient client;
        /// <summary>
        /// Serializes writes so the bytes of two messages never interleave.
        /// </summary>
        private readonly SemaphoreSlim writeLock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Held by SendDataAsync across its send and the read of the reply, so two SendDataAsync
        /// calls cannot read each other's replies. SendOnlyAsync and ReceiveMessage do not take it.
        /// </summary>
        private readonly SemaphoreSlim exchangeLock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Checked by ThrowIfDisposed, which only InitializeAsync calls.
        /// </summary>
        private bool isDisposed;

        public bool IsConnected => IsClientConnected(client);

        private static bool IsClientConnected(TcpClient tcpClient)
        {
            try
            {
                if (tcpClient == null)
                {
                    return false;
                }

                if (!tcpClient.Connected)
                {
                    return false;
                }

                Socket socket = tcpClient.Client;
                // A zero-timeout Poll reports readable both when data waits and when the peer has
                // closed. Readable with no bytes available is treated as closed.
                return socket != null && (!socket.Poll(0, SelectMode.SelectRead) || socket.Available != 0);
            }
            catch (SocketException)
            {
                return false;
            }
            catch (ObjectDisposedException)
            {
                return false;
            }
        }

        /// <summary>
        /// Inicjalizuje połączenie TCP z terminalem PolCard.
        /// </summary>
        /// <param name="terminalInterface">Adres terminala.</param>
        /// <param name="terminalPort">Port terminala.</param>
        /// <param name="localInterface">Lokalny adres (interfejs komputera) używany do połączenia.</param>
        /// <param name="localPort">Port komputera używany do wyjściowego połączenia (brak = automatyczny).</param>
        /// <param name="progress">Opcjonalny callback do raportowania postępu inicjalizacji.</param>
        /// <returns>True jeśli połączenie zostało pomyślnie zainicjalizowane.</returns>
        public async Task<bool> InitializeAsync(
            IPAddress terminalInterface,
            int terminalPort,
            IPAddress localInterface = null,
            int? localPort = null,
            IProgress<string> progress = null)
        {
            ThrowIfDisposed();
            // Close runs before the argument check, so an existing connection is dropped even if
            // the call then throws for a missing localInterface.
            Close();
            if (localInterface == null)
            {
                throw new ArgumentNullException("localInterface");
            }
            if (localPort == null)
            {
                progress?.Report("Nie podano portu lokalnego, zostanie wybrany automatycznie");
            }

            progress?.Report("Próba połączenia z terminalem");
            // Port 0 lets the operating system pick the local port.
            var endpoint = new IPEndPoint(localInterface, localPort ?? 0);
            progress?.Report($"Połączenie TCP: lokalny endpoint {endpoint}, zdalny endpoint {terminalInterface}:{terminalPort}");

            try
            {
                await ConnectAsync(endpoint, terminalInterface, terminalPort, TimeSpan.FromSeconds(50.0));
                progress?.Report($"Połączenie TCP: lokalny endpoint {client.Client.LocalEndPoint}, zdalny endpoint {client.Client.RemoteEndPoint}");

                if (client.Connected)
                {
                    progress?.Report("Pomyślnie połączono z terminalem");
                    return true;
                }

                progress?.Report("Łączenie z terminalem nie powiodło się spróbuj ponownie");
                Close();
                return false;
            }
            catch
            {
                // Timeout and socket errors propagate after cleanup, unlike the send and receive
                // paths.
                Close();
                throw;
            }
        }

        /// <summary>
        /// Wysyła dane do terminal i oczekuje na odpowiedź.
        /// </summary>
        public async Task<string> SendDataAsync(byte[] data, ILogger logger)
        {
            await exchangeLock.WaitAsync();
            try
            {
                // Captured before sending so the reply is read from the same stream the request
                // went to. A failed send skips the read.
                NetworkStream sendingStream = stream;
                var isSent = await SendOnlyAsync(data, logger);
                if (!isSent)
                {
                    return null;
                }

                return await ReceiveMessageAsync(sendingStream, logger);
            }
            finally
            {
                exchangeLock.Release();
            }
        }

        public async Task<bool> SendOnlyAsync(byte[] data, ILogger logger)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data", "Brak danych do wysłania");
            }
            // Snapshot taken before waiting for the lock. After a reconnect during the wait, the
            // old snapshot fails the check and the new connection is left alone.
            TcpClient sendingClient = client;
            NetworkStream sendingStream = stream;

            await writeLock.WaitAsync();
            try
            {
                if (sendingStream == null || !IsClientConnected(sendingClient))
                {
                    return false;
                }

                // The payload log below skips the 2-byte prefix. Data shorter than two bytes
                // throws there and lands in the catch, which closes the connection and returns
                // false.
                logger.LogDebug($"Połączenie TCP: lokalny endpoint {sendingClient.Client.LocalEndPoint}, zdalny endpoint {sendingClient.Client.RemoteEndPoint}");

                // Wyświetlanie danych bez 2 pierwszych bajtów (długość)
                string payloadText = Encoding.ASCII.GetString(data, 2, data.Length - 2);
                logger.LogDebug($"Wysyłanie wiadomości (tekst): {payloadText} (Długość: {payloadText.Length})");
                logger.LogDebug($"Wysyłanie wiadomości (byte) {string.Join(", ", data)}; o długości {data.Length}");

                await sendingStream.WriteAsync(data, 0, data.Length);
                await sendingStream.FlushAsync();

                return true;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Błąd podczas wysyłania danych do terminala");
                if (client == sendingClient)
                {
                    Close();
                }
                return false;
            }
            finally
            {
                writeLock.Release();
            }
        }

        public Task<string> ReceiveMessage(ILogger logger)
        {
            return ReceiveMessageAsync(stream, logger);
        }

        /// <summary>
        /// Returns null when there is no stream, at end of stream, for an out-of-range length, or
        /// on a read error. Every case except the first closes the connection if it is still
        /// current.
        /// </summary>
        private async Task<string> ReceiveMessageAsync(NetworkStream receivingStream, ILogger logger)
        {
            if (receivingStream == null)
            {
                return null;
            }

            try
            {
                byte[] lengthBytes = new byte[2];
                int headerRead = 0;
                // ReadAsync may return fewer bytes than asked, so the header and the body are each
                // read in a loop.
                while (headerRead < 2)
                {
                    int bytesRead = await receivingStream.ReadAsync(lengthBytes, headerRead, lengthBytes.Length - headerRead);
                    if (bytesRead == 0)
                    {
                        if (headerRead == 0)
                        {
                            logger.LogDebug("Terminal zakończył połączenie TCP (EOF).");
                        }
                        else
                        {
                            logger.LogWarning("Terminal zamknął TCP w trakcie odbierania nagłówka AML.");
                        }

                        if (stream == receivingStream)
                        {
                            Close();
                        }
                        return null;
                    }
                    headerRead += bytesRead;
                }

                // Big-endian length: bytes 0x01 and 0x2C mean 300 body bytes. Zero and anything
                // above 16384 are refused.
                int length = (lengthBytes[0] << 8) | lengthBytes[1];
                if (length <= 0 || length > 16384)
                {
                    logger.LogWarning($"Otrzymano nieprawidłową długość AML: {length}. Ignoruję.");
                    if (stream == receivingStream)
                    {
                        Close();
                    }
                    return null;
                }

                byte[] buffer = new byte[length];
                int totalRead = 0;
                while (totalRead < length)
                {
                    int bytesRead = await receivingStream.ReadAsync(buffer, totalRead, length - totalRead);
                    if (bytesRead <= 0)
                    {
                        logger.LogWarning("Połączenie przerwane w trakcie czytania treści wiadomości.");
                        if (stream == receivingStream)
                        {
                            Close();
                        }
                        return null;
                    }

                    totalRead += bytesRead;
                }

                // ASCII decoding turns bytes above 0x7F into '?', so Polish letters survive only
                // when sent as hex digits for PolCardMapper to decode.
                string response = Encoding.ASCII.GetString(buffer);
                logger.LogDebug("Odebrano: " + response);
                return response;
            }
            catch (System.IO.IOException ex)
            {
                logger.LogError("Błąd wejścia/wyjścia (Timeout/Reset): " + ex.Message);
                if (stream == receivingStream)
                {
                    Close();
                }
                return null;
            }
            catch (Exception ex)
            {
                logger.LogError("Błąd podczas odbierania wiadomości: " + ex.Message);
                if (stream == receivingStream)
                {
                    Close();
                }
                return null;
            }
        }

        /// <summary>
        /// Zamyka połączenie TCP.
        /// </summary>
        public bool Close()
        {
            var stream = this.stream;
            var client = this.client;
            this.stream = null;
            this.client = null;

            try
            {
                stream?.Dispose();
            }
            catch (Exception)
            {
            }

            try
            {
                client?.Close();
            }
            catch (Exception)
            {
            }

            try
            {
                client?.Dispose();
            }
            catch (Exception)
            {
            }

            return true;
        }

        /// <summary>
        /// Races the connect against a delay, and on timeout disposes the new client and throws
        /// TimeoutException. Any failure disposes the new client and rethrows, leaving the fields
        /// untouched.
        /// </summary>
        private async Task ConnectAsync(IPEndPoint local, IPAddress remote, int port, TimeSpan timeout)
        {
            TcpClient newClient = null;
            try
            {
                newClient = new TcpClient(local);
                Task connectTask = newClient.ConnectAsync(remote, port);
                Task completedTask = await Task.WhenAny(connectTask, Task.Delay(timeout));
                if (completedTask != connectTask)
                {
                    newClient.Dispose();
                    throw new TimeoutException($"Przekroczono czas oczekiwania na połączenie z {remote}:{port}.");
                }

                await connectTask;
                if (!newClient.Connected)
                {
                    throw new SocketException(10057);
                }
            }
            catch
            {
                newClient?.Dispose();
                throw;
            }

            client = newClient;
            stream = newClient.GetStream();
        }

        /// <summary>
        /// Closes only when disposing is true, and the flag makes repeat calls no-ops.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (isDisposed)
            {
                return;
            }

            if (disposing)
            {
                Close();
            }

            isDisposed = true;
        }

        private void ThrowIfDisposed()
        {
            if (isDisposed)
            {
                throw new ObjectDisposedException(nameof(TcpCommunicationService));
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
