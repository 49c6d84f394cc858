/*
 * Keeps one TCP connection to the terminal and sends a request on it and reads back the reply.
 * InitializeAsync must succeed before SendDataAsync does anything. It binds to the required local
 * interface, connects through ConnectAsync within 50 seconds and stores the client only on
 * success. SendDataAsync writes the frame, then reads windows-1250 text until ETX has arrived and
 * no more data is waiting, returning null on any failure. IsConnected combines the socket state
 * with a flag that only a send failing with a socket timeout sets to false.
 */
using zaltelin.Payments.eService.Exceptions;
using zaltelin.Payments.Abstractions.Interfaces;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace zaltelin.Payments.eService.Services
{
    public class TcpCommunicationService : ITcpCommunicationService, IDisposable
    {
        /// <summary>
        /// Null until ConnectAsync succeeds; Close, Dispose and a failed initialization set it back
        /// to null.
        /// </summary>
        TcpClient client;
        private bool isLastSendDataSucceeded = true;
        private bool isDisposed = false;

        /// <summary>
        /// A socket-level timeout in SendDataAsync makes this false even while the socket still
        /// reports Connected.
        /// </summary>
        public bool IsConnected => (client?.Connected ?? false) && isLastSendDataSucceeded;


        #region Public methods

        /// <summary>
        /// Inicjuje połączenie z terminalem po TCP.
        /// </summary>
        /// <param name="terminalAddress">Adres IP terminala.</param>
        /// <param name="terminalPort">Numer portu nasłuchującego po stronie terminala.</param>
        /// <param name="localInterface">
        /// Adres interfejsu sieciowego z którego ma być vykonywana komunikacja, podany interfejs musi być możliwy do połączenia
        /// z interfejsem terminala.
        /// </param>
        /// <param name="localPort">
        /// Port do użycia lokalnie (tu zestawiany będzie socket).
        /// Parametr opcjonalny, jeżeli nie zostanie podany zostanie wybrany losowo przez system operacyjny.
        /// </param>
        /// <param name="progress">Obiekt informujący o postępie na poszczególnych etapach łączenia</param>
        /// <returns>True jeżeli połączenie powiodło się, false w przeciwnym wypadku.</returns>
        public async Task<bool> InitializeAsync(IPAddress terminalAddress, int terminalPort, IPAddress localInterface = null, int? localPort = null, IProgress<string> progress = null)
        {
            try
            {
                // Despite the null default, a local interface is required. The throw is caught
                // below, the client is disposed and the exception is rethrown.
                if (localInterface == null)
                    throw new ArgumentNullException(nameof(localInterface));

                if (!localPort.HasValue)
                    progress?.Report("Nie podano portu lokalnego, zostanie wybrany automatycznie");


                progress?.Report("Próba połączenia z terminalem");
                // Port 0 lets the operating system choose a free local port.
                IPEndPoint local = new IPEndPoint(localInterface, localPort ?? 0);

                try
                {
                    await ConnectAsync(local, terminalAddress, terminalPort, TimeSpan.FromSeconds(50));
                }
                catch (SocketException ex) when (localPort.HasValue && ex.SocketErrorCode == SocketError.AddressAlreadyInUse)
                {
                    // Only applies when the caller asked for a specific port; other socket errors
                    // pass through unchanged.
                    throw new PortAlreadyInUseException($"Port {localPort.Value} jest już zajęty", ex);
                }

                if (client?.Connected ?? false)
                {
                    progress?.Report("Pomyślnie połączono z terminalem");
                    isLastSendDataSucceeded = true;
                    return true;
                }

                // The client may be null here, so any exception from Close is ignored.
                try
                {
                    client.Close();
                }
                catch
                {
                }
                client?.Dispose();
                client = null;
                progress?.Report("Łączenie z terminalem nie powiodło się spróbuj ponownie");
                return false;
            }
            catch
            {
                // Any failure, including a timeout or busy port, also drops a previously stored
                // client before rethrowing.
                client?.Dispose();
                client = null;
                throw;
            }

        }

        /// <summary>
        /// Metoda wysyła dane na adres pod którym znajduje się terminal z którym mamy połączenie.
        /// </summary>
        /// <param name="data">Dane do wysłania</param>
        /// <returns>Odebrane dane po wysłaniu</returns>
        public async Task<string> SendDataAsync(byte[] data, ILogger logger = null)
        {
            // Checked outside the try, so a null argument throws instead of returning null.
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data), "Brak danych do wysłania");
            }

            try
            {
                // Without a connected client the method returns null and leaves
                // isLastSendDataSucceeded unchanged.
                if (client != null && client.Connected)
                {
                    var stream = client.GetStream();
                    // Every send waits 300 ms before writing.
                    await Task.Delay(300);
                    logger?.LogDebug("-->" + PrepareLogMessage(data));
                    await stream.WriteAsync(data, 0, data.Length);

                    // Counts 5 ms sleeps over the whole reply and is never reset. More than 200
                    // waits, at least about one second in total, raises ReadTimeoutException.
                    int currentWaitTime = 0;

                    if (stream.CanRead)
                    {
                        byte[] readBuffer = new byte[1024];
                        StringBuilder result = new StringBuilder();

                        int numberOfBytesRead = 0;

                        // The first ReadAsync waits for data without a limit. After that, reading
                        // goes on while bytes keep coming and either more data is waiting or no
                        // ETX has been seen yet.
                        do
                        {
                            while (result.Length > 0 && !stream.DataAvailable)
                            {
                                if (currentWaitTime > 200)
                                {
                                    throw new ReadTimeoutException();
                                }
                                Thread.Sleep(5);
                                currentWaitTime++;
                            }

                            // A return of 0 means the remote side closed the stream, which ends
                            // the loop.
                            numberOfBytesRead = await stream.ReadAsync(readBuffer, 0, readBuffer.Length);

                            // Each chunk is decoded on its own with windows-1250.
                            result.Append(Encoding.GetEncoding("windows-1250").GetString(readBuffer, 0, numberOfBytesRead));
                        }
                        while (numberOfBytesRead > 0 && (stream.DataAvailable || result.ToString().IndexOf('\u0003') == -1));
                        logger?.LogDebug("<--" + PrepareLogMessage(readBuffer));
                        isLastSendDataSucceeded = true;
                        return result.ToString();
                    }
                    else
                    {
                        isLastSendDataSucceeded = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Only a socket timeout, direct or as the inner exception, marks the connection as
                // failed. ReadTimeoutException and other errors just return null.
                if (ex is SocketException socketException && socketException.SocketErrorCode == SocketError.TimedOut
                    || ex.InnerException is SocketException innerException && innerException.SocketErrorCode == SocketError.TimedOut)
                {
                    isLastSendDataSucceeded = false;

                }
                Console.WriteLine(ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Zamyka połączenie. Po wykonaniu tej operacji można wykonać metodę Initialize.
        /// </summary>
        /// <returns>Zawsze zwraca true.</returns>

        public bool Close()
        {
            try
            {
                // If client is null, the exception is swallowed and true is still returned.
                client.Close();
                client?.Dispose();
                client = null;
                return true;
            }
            catch (Exception)
            {
                return true;
            }
        }

        #endregion

        #region Private methods

        private async Task ConnectAsync(IPEndPoint local, IPAddress remote, int port, TimeSpan timeout)
        {
            TcpClient localClient = null;

            try
            {
                // Binding the local endpoint happens here, so a busy local port fails before any
                // connection attempt.
                localClient = new TcpClient(local);

                var connectTask = localClient.ConnectAsync(remote, port);
                using (var timeoutCancellation = new CancellationTokenSource())
                {
                    Task delayTask = Task.Delay(timeout, timeoutCancellation.Token);

                    // Races the connect against the timeout delay. Disposing the client afterwards
                    // aborts the pending connect.
                    if (await Task.WhenAny(connectTask, delayTask) != connectTask)
                    {
                        localClient.Dispose();

                        // Ensure that any error (like cancellation) will be retrieved.
                        connectTask.ContinueWith(task => task.Exception, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.NotOnRanToCompletion, TaskScheduler.Default);

                        // Propagates to InitializeAsync, which disposes and rethrows.
                        throw new TimeoutException();
                    }

                    // This call returns the completed connectTask or throws
                    // its exception/cancellation in case of failure.
                    timeoutCancellation.Cancel();
                    // Rethrows any connect error, since WhenAny only reports completion.
                    await connectTask;
                }
            }
            catch
            {
                localClient?.Dispose();
                throw;
            }

            // Assigned only after a successful connect, so a failed attempt never replaces client
            // here.
            client = localClient;
        }

        private string PrepareLogMessage(byte[] data)
        {
            // Shows control bytes as names so log lines stay readable.
            return Encoding.GetEncoding("windows-1250").GetString(data, 0, data.Length)
                .Replace("\u0002", "STX")
                .Replace("\u0003", "ETX")
                .Replace("\u001C", "FS")
                .Replace("\u001D", "GS")
                .Replace("\u001E", "RS")
                ;
        }

        #endregion


        #region IDisposable

        protected virtual void Dispose(bool disposing)
        {
            // Repeat calls do nothing.
            if (isDisposed)
                return;

            if (disposing)
            {
                client?.Close();
                client?.Dispose();
            }

            // The reference is cleared even when called with disposing false.
            client = null;
            isDisposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
