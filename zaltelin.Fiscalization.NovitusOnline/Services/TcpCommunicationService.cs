/*
 * Keeps one TCP connection to a fiscal printer and runs blocking request and reply exchanges over
 * it. InitializeAsync must run first. It binds to the given local interface and port, connects
 * through ConnectAsync with a two-second timeout, and stores the client only on success. SendData
 * writes a framed message and collects the ASCII reply until it ends with the backslash
 * terminator, while SendByte sends one byte and returns whatever bytes arrive. Both catch their
 * exceptions and return null or an empty array; a timeout makes IsConnected report false until a
 * later exchange or connection succeeds.
 */
using zaltelin.Fiscalization.NovitusOnline.Exceptions;
using zaltelin.Fiscalization.NovitusOnline.Interface;
using zaltelin.Fiscalization.NovitusOnline.Utils;
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace zaltelin.Fiscalization.NovitusOnline.Services;

public class TcpCommunicationService : INovitusCommunicationsService, IDisposable
{
    /// <summary>
    /// Set only by ConnectAsync after a completed connect. It is cleared on failed initialization
    /// and on Dispose.
    /// </summary>
    private TcpClient client;
    private bool isDisposed;

    /// <summary>
    /// Starts true, so a fresh connection is judged by socket state alone. Only a timeout in
    /// SendData or SendByte sets it to false.
    /// </summary>
    private bool isLastSendDataSucceeded = true;

    public bool IsConnected => (client?.Connected ?? false) && isLastSendDataSucceeded;

    /// <summary>
    /// Nawiązuje połączenie z drukarką
    /// </summary>
    /// <param name="printerAddress">IP drukarki</param>
    /// <param name="printerPort">Port drukarki</param>
    /// <param name="progress">
    /// Opcjonalny parametr, raportuje postęp połączenia.
    /// W przypadku podania <paramref name="localPort"/> jako <see langword="null"/> <paramref name="progress"/> raportuje również czy port lokalny masz ustawiony na "0"
    /// </param>
    /// <returns>
    /// Zadanie raportujące o statusie połączenia: <see langword="true"/> - jeżeli połączenie zakończyło się sukcesem, <see langword="false"/> - jeżeli połączenie nie udało się nawiązać
    /// </returns>
    /// <exception cref="PortAlreadyInUseException">Podany port lokalny jest już zajęty</exception>
    public async Task<bool> InitializeAsync(
        IPAddress printerAddress,
        int printerPort,
        IPAddress localInterface,
        int? localPort = default,
        IProgress<string> progress = default)
    {
        try
        {
            // This check sits inside the try, so the outer catch also disposes any client left
            // from an earlier connection before rethrowing.
            if (localInterface == null)
            {
                throw new ArgumentNullException(nameof(localInterface));
            }

            if (!localPort.HasValue)
            {
                progress?.Report("Nie podano portu lokalnego, zostanie wybrany automatycznie");
            }

            progress?.Report("Próba połączenia z drukarką fiskalną");
            // Port 0 lets the operating system choose a free local port.
            IPEndPoint localEP = new IPEndPoint(localInterface, localPort ?? 0);

            try
            {
                // A timeout comes out of ConnectAsync as a TimeoutException. It reaches the outer
                // catch, which disposes the client and rethrows.
                await ConnectAsync(localEP, printerAddress, printerPort, TimeSpan.FromSeconds(2));
            }
            catch (SocketException ex) when (localPort.HasValue && ex.SocketErrorCode == SocketError.AddressAlreadyInUse)
            {
                // Only a busy port that was explicitly requested becomes
                // PortAlreadyInUseException. With an automatic port, the SocketException passes on
                // unchanged.
                throw new PortAlreadyInUseException(
                    $"Port {localPort.Value} jest już zajęty",
                    ex);
            }

            // ConnectAsync either throws or sets client, so here client is non-null. The branch
            // below handles a client that does not report itself connected.
            if (client?.Connected ?? false)
            {
                progress?.Report("Pomyślnie połączono z drukarką fiskalną");
                // Clears a timeout flag left by earlier failed exchanges.
                isLastSendDataSucceeded = true;
                return true;
            }

            // Próba zamknięcia połączenia na wszelki wypadek
            try
            {
                client.Close();
            }
            catch
            {
            }

            client?.Dispose();
            client = null;
            progress?.Report("Łączenie z drukarką nie powiodło się spróbuj ponownie");
            return false;
        }
        catch
        {
            // Clearing the field makes IsConnected false, and later sends do nothing until a new
            // InitializeAsync.
            client?.Dispose();
            client = null;
            throw;
        }
    }

    public string SendData(byte[] data)
    {
        if (data == null)
        {
            throw new ArgumentNullException(nameof(data), "Brak danych do wysłania");
        }

        try
        {
            // Without a connected client the method skips everything and returns null.
            if (client?.Connected ?? false)
            {
                var stream = client.GetStream();
                // Debufferingu strumienia
                while (stream.DataAvailable)
                {
                    var buffer = new byte[1024];
                    stream.Read(buffer, 0, buffer.Length);
                }
                stream.Write(data, 0, data.Length);
                // The polling loop below uses this as its idle limit. After five 1000 ms sleeps
                // with no data it throws a timed-out SocketException, so silence costs about 5.5 s
                // including the sleep below.
                stream.ReadTimeout = 5000;
                // Gives the printer a head start before polling begins.
                Thread.Sleep(500);
                // If the stream cannot be read, the write counts as a success that returns no
                // reply.
                if (!stream.CanRead)
                {
                    isLastSendDataSucceeded = true;
                    return null;
                }

                var readBuffer = new byte[1024];
                var stringBuilder = new StringBuilder();
                int numberOfBytesRead = 0;
                int idleMilliseconds = 0;
                // Nie można sprawdzać CanRead, a ReadTimeout sprawia, że przez okres timeoutu zajmuje mi wątek nawet po przesłaniu odpowiedzi, bo nie zostanie ciągnięte. Musiałem tu zrobić lekki hack, także jeżeli masz coś w buforze to będzie to odblokowywać.
                do
                {
                    // Sleeping only while no data is pending keeps Read from blocking for the
                    // whole ReadTimeout once the reply has arrived.
                    if (!stream.DataAvailable)
                    {
                        if (idleMilliseconds >= stream.ReadTimeout)
                        {
                            throw new SocketException((int)SocketError.TimedOut);
                        }
                        Thread.Sleep(1000);
                        idleMilliseconds += 1000;
                    }
                    else
                    {
                        // Any data resets the idle count, so a slow reply arriving in chunks is
                        // not cut off.
                        idleMilliseconds = 0;
                        numberOfBytesRead = stream.Read(readBuffer, 0, readBuffer.Length);
                        // Reads ASCII rather than the EncodingService code page, so bytes above
                        // 0x7F come out as '?'.
                        stringBuilder.Append(Encoding.ASCII.GetString(readBuffer, 0, numberOfBytesRead));
                    }
                } while (stream.DataAvailable || (numberOfBytesRead > 0 && readBuffer[numberOfBytesRead - 1] != ConstFlags.ENDChar));

                isLastSendDataSucceeded = true;
                return stringBuilder.ToString();
            }
        }
        catch (Exception ex)
        {
            // Only timeouts, whether thrown directly or wrapped as the inner exception of a
            // NetworkStream IOException, mark the link as failed. Other errors are only written to
            // the console.
            if ((ex as SocketException)?.SocketErrorCode == SocketError.TimedOut ||
                (ex.InnerException as SocketException)?.SocketErrorCode == SocketError.TimedOut)
            {
                isLastSendDataSucceeded = false;
            }
            Console.WriteLine(ex.Message);
        }
        return null;
    }

    public byte[] SendByte(byte data)
    {
        var ret = new System.Collections.Generic.List<byte>();
        try
        {
            if (client?.Connected ?? false)
            {
                var stream = client.GetStream();

                stream.WriteByte(data);
                stream.ReadTimeout = 5000;

                // If the stream cannot be read, the byte counts as sent with an empty reply.
                if (!stream.CanRead)
                {
                    isLastSendDataSucceeded = true;
                    return new byte[0];
                }

                byte[] readBuffer = new byte[1024];
                // Unlike SendData, this reads at once and can block in Read for up to the 5000 ms
                // ReadTimeout. It then keeps reading only while bytes are already pending, with no
                // check for a terminator.
                do
                {
                    int numberOfBytesRead = stream.Read(readBuffer, 0, readBuffer.Length);

                    // Take copies only the bytes read in this pass, not the rest of the reused
                    // buffer.
                    ret.AddRange(readBuffer.Take(numberOfBytesRead));
                } while (stream.DataAvailable);

                isLastSendDataSucceeded = true;
                return ret.ToArray();
            }
        }
        catch (Exception ex)
        {
            if ((ex as SocketException)?.SocketErrorCode == SocketError.TimedOut ||
                (ex.InnerException as SocketException)?.SocketErrorCode == SocketError.TimedOut)
            {
                isLastSendDataSucceeded = false;
            }
            Console.WriteLine(ex.Message);
        }
        return new byte[0];
    }

    private async Task ConnectAsync(IPEndPoint local, IPAddress remote, int port, TimeSpan timeout)
    {
        TcpClient localClient = null;
        try
        {
            // Constructing TcpClient with a local endpoint binds at once, so an address-in-use
            // SocketException is raised here, before the connect starts.
            localClient = new TcpClient(local);
            var socketAndConnectTask = localClient.ConnectAsync(remote, port);

            using var timeoutCancellation = new CancellationTokenSource();
            var delayTask = Task.Delay(timeout, timeoutCancellation.Token);

            // Races the connect against the delay. If the delay finishes first, the attempt is
            // abandoned and a TimeoutException is thrown.
            if (await Task.WhenAny(socketAndConnectTask, delayTask) != socketAndConnectTask)
            {
                // Disposing the client closes the socket under the pending connect.
                localClient.Dispose();

                // do not wait for socketAndConnectTask completion, we no longer interested in the
                // result of socketAndConnectTask, so attach an error-observing continuation to it
                // to prevent the runtime's unobserved task exception event from being raised
                socketAndConnectTask.ContinueWith(task => { _ = task.Exception; }, CancellationToken.None,
                    TaskContinuationOptions.OnlyOnFaulted | TaskContinuationOptions.ExecuteSynchronously,
                    TaskScheduler.Default);

                throw new TimeoutException();
            }

            // Stops the pending delay once the connect has won the race.
            timeoutCancellation.Cancel();
            // Awaiting brings out any connect failure, which the catch below disposes and
            // rethrows.
            await socketAndConnectTask;
            // Assigned only after a completed connect, so the field never holds an attempt still
            // in progress.
            client = localClient;
        }
        catch
        {
            localClient?.Dispose();
            throw;
        }
    }

    /// <summary>
    /// The isDisposed flag makes repeated calls do nothing. With disposing false, the client is
    /// only dropped, not closed.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!isDisposed)
        {
            if (disposing)
            {
                client?.Close();
                client?.Dispose();
            }

            client = null;
            isDisposed = true;
        }
    }

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }
}
