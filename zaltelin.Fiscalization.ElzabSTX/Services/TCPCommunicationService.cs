/*
 * Holds one TCP connection to the fiscal printer and exchanges request and reply frames over it
 * synchronously. InitializeAsync binds to a given local interface and optional port, connects with
 * a two-second timeout through ConnectAsync, and reports progress messages; the client field is
 * set only after a connect succeeds. SendData discards stale bytes, writes a frame, then reads
 * until the last byte received is ETX, and a timeout marks the link unhealthy so IsConnected turns
 * false. Nothing is sent until InitializeAsync has succeeded.
 */
using zaltelin.Fiscalization.ElzabSTX.Exceptions;
using zaltelin.Fiscalization.ElzabSTX.Interface;
using zaltelin.Fiscalization.ElzabSTX.Utils;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace zaltelin.Fiscalization.ElzabSTX.Services
{
    /// <summary>
    /// Usługa komunikacji po TCP
    /// </summary>
    public class TCPCommunicationService : IElzabSTXCommunicationService, IDisposable
    {
        #region Constructor

        public TCPCommunicationService() { }

        #endregion

        #region Fields

        private TcpClient client = null;
        private bool isDisposed = false;
        private bool isLastSendDataSucceeded = true;

        #endregion

        #region Properties

        /// <summary>
        /// A read timeout in SendData is the only thing that clears the flag; a successful connect
        /// or exchange sets it again.
        /// </summary>
        public bool IsConnected => client?.Connected == true && isLastSendDataSucceeded;

        #endregion

        #region Methods

        public async Task<bool> InitializeAsync(IPAddress printerAddress, int printerPort, IPAddress localInterface, int? localPort = null, IProgress<string> progress = null)
        {
            try
            {
                if (localInterface == null)
                {
                    // Thrown inside the try, so the outer catch still drops any client and
                    // rethrows.
                    throw new ArgumentNullException(nameof(localInterface));
                }                

                if (localPort == null)
                {
                    progress?.Report("Nie podano portu lokalnego, zostanie wybrany automatycznie");
                }

                progress?.Report("Próba połączenia z drukarką fiskalną");
                // A null port becomes 0, which lets the operating system pick a free port.
                var ep = new IPEndPoint(localInterface, localPort.GetValueOrDefault());

                // try to connect to the printer
                try
                {
                    await ConnectAsync(ep, printerAddress, printerPort, TimeSpan.FromSeconds(2));
                }
                // specified port is already in use
                catch (SocketException ex) when (localPort != null && ex.SocketErrorCode == SocketError.AddressAlreadyInUse)
                {
                    throw new PortAlreadyInUseException($"Port {localPort.Value} jest już zajęty");
                }
                              
                // if connected succeeded
                if (client?.Connected == true)
                {
                    progress?.Report("Pomyślnie połączono z drukarką fiskalną");
                    isLastSendDataSucceeded = true;
                    return true;
                }

                // housekeeping
                try
                {
                    // Reached only when ConnectAsync returned without throwing but the socket is
                    // not connected; errors from Close are ignored.
                    client.Close();
                }
                catch { }
                client?.Dispose();
                client = null;

                progress?.Report("Łączenie z drukarką nie powiodło się spróbuj ponownie");
                return false;
            }
            catch
            {
                // housekeeping
                client?.Dispose();
                // Any failure drops the client reference before rethrowing, so IsConnected reports
                // false.
                client = null;
                throw;
            }
        }

        private async Task ConnectAsync(IPEndPoint local, IPAddress remote, int port, TimeSpan timeout)
        {
            TcpClient localClient = null;
            try
            {
                // This constructor binds the socket to the local endpoint at once, so a port
                // conflict can already surface here.
                localClient = new TcpClient(local);

                // sometimes connecft task finish only on timeout
                var connectTask = localClient.ConnectAsync(remote, port);
                using (var timeoutCancellation = new CancellationTokenSource())
                {
                    var timeoutTask = Task.Delay(timeout, timeoutCancellation.Token);

                    // timeout occured
                    if (await Task.WhenAny(connectTask, timeoutTask) != connectTask)
                    {
                        localClient.Dispose();

                        // Reads the exception of the abandoned connect task so its failure is
                        // observed rather than left unobserved.
                        _ = connectTask.ContinueWith(task => { var ex = task.Exception; }, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.NotOnRanToCompletion, TaskScheduler.Default);
                        throw new TimeoutException();
                    }
                    // any other exception
                    timeoutCancellation.Cancel();
                    // When the connect finishes first, the delay is cancelled, and awaiting
                    // rethrows any connect error, such as AddressAlreadyInUse.
                    await connectTask;
                }
            }
            catch
            {
                localClient?.Dispose();
                throw;
            }

            // Assigned only after a successful connect, so a failed attempt never replaces the
            // field.
            client = localClient;
        }

        public string SendData(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data), "Brak danych do wysłania");
            }
            try
            {
                if (client?.Connected == true)
                {
                    var stream = client.GetStream();

                    // Drains leftover bytes from earlier exchanges in 1 KB chunks so they are not
                    // read as part of this reply.
                    while (stream.DataAvailable)
                    {
                        byte[] tempBuffer = new byte[1024];
                        stream.Read(tempBuffer, 0, tempBuffer.Length);
                    }


                    stream.Write(data, 0, data.Length);
                    stream.ReadTimeout = 5000;
                    // A fixed 500 ms pause after writing, before the reply is read.
                    Thread.Sleep(500);
                    if (!stream.CanRead)
                    {
                        isLastSendDataSucceeded = true;
                        return null;
                    }

                    byte[] buffer = new byte[1024];

                    StringBuilder receivedData = new StringBuilder();
                    int numberOfBytesRead = 0;

                    // Loops while more bytes are buffered or while the last chunk did not end with
                    // ETX; a zero-byte read ends the loop.
                    do
                    {
                        // Poll takes microseconds, so 5000 * 1000 = 5,000,000 µs, a five-second
                        // wait. If nothing arrives in that time, the timeout SocketException marks
                        // the link unhealthy in the catch.
                        if (!stream.DataAvailable && !client.Client.Poll(stream.ReadTimeout * 1000, SelectMode.SelectRead))
                        {
                            throw new SocketException((int)SocketError.TimedOut);
                        }

                        numberOfBytesRead = stream.Read(buffer, 0, buffer.Length);
                        // ASCII decoding turns any byte above 0x7F into '?'.
                        receivedData.Append(Encoding.ASCII.GetString(buffer, 0, numberOfBytesRead));
                    } while (stream.DataAvailable || numberOfBytesRead > 0 && buffer[numberOfBytesRead - 1] != ConstFlags.ETX);

                    isLastSendDataSucceeded = true;
                    return receivedData.ToString();
                }

            }
            catch (Exception ex)
            {
                // Only timeouts, thrown directly or wrapped as an inner exception as stream reads
                // do, clear the health flag; other errors are just printed, and null is returned.
                if (ex is SocketException se && se.SocketErrorCode == SocketError.TimedOut || ex.InnerException is SocketException soex && soex.SocketErrorCode == SocketError.TimedOut)
                {
                    isLastSendDataSucceeded = false;
                }

                Console.WriteLine(ex.Message);
            }
            // Also returns null without sending anything when no client is connected.
            return null;
        }

        protected virtual void Dispose(bool disposing)
        {
            // Repeated Dispose calls do nothing after the first.
            if (isDisposed)
            {
                return;
            }

            if (disposing)
            {
                client?.Close();
                client?.Dispose();
            }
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
