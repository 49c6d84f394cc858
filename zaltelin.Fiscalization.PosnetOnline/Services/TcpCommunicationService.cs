/*
 * Keeps one TCP connection to a fiscal printer and exchanges request and response frames over it.
 * InitializeAsync connects through ConnectAsync, which stores the client only after the connection
 * completes within the timeout. SendData returns null while no connected client exists. The
 * isLastSendDataSucceeded flag is cleared when a socket timeout occurs during a send, and it feeds
 * IsConnected. As a result, one timed-out exchange makes the service report itself disconnected
 * until a later send or InitializeAsync succeeds.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using zaltelin.Fiscalization.Abstractions.Interfaces;
using zaltelin.Fiscalization.PosnetOnline.Exceptions;

namespace zaltelin.Fiscalization.PosnetOnline.Services
{
	public class TcpCommunicationService : ICommunicationService, IDisposable
	{
		public bool IsConnected
		{
			get
			{
				return (this.client?.Connected ?? false) && this.isLastSendDataSucceeded;
			}
		}

		public async Task<bool> InitializeAsync(IPAddress printerAddress, int printerPort, IPAddress localInterface = null, int? localPort = null, IProgress<string> progress = null)
		{
			bool isConnected;
			try
			{
				// A local interface is required. A null localPort becomes port 0 in the endpoint,
				// which lets the system choose a free port.
				if (localInterface == null)
				{
					throw new ArgumentNullException("localInterface");
				}
				if (localPort == null)
				{
					progress?.Report("Nie podano portu lokalnego, zostanie wybrany automatycznie");
				}
				progress?.Report("Próba połączenia z drukarką fiskalną");
				IPEndPoint localEp = new IPEndPoint(localInterface, localPort ?? 0);
				// Only an explicitly requested port is reported as already in use. With an
				// automatic port, the SocketException propagates unchanged.
				try
				{
					await this.ConnectAsync(localEp, printerAddress, printerPort, TimeSpan.FromSeconds(2.0));
				}
				catch (SocketException ex) when (localPort != null && ex.SocketErrorCode == SocketError.AddressAlreadyInUse)
				{
					throw new PortAlreadyInUseException(string.Format("Port {0} jest już zajęty", localPort.Value), ex);
				}
				if (this.client?.Connected ?? false)
				{
					progress?.Report("Pomyślnie połączono z drukarką fiskalną");
					// Clears any earlier send timeout so that IsConnected reflects the new
					// connection.
					this.isLastSendDataSucceeded = true;
					isConnected = true;
				}
				else
				{
					try
					{
						this.client.Close();
					}
					catch
					{
					}
					this.client?.Dispose();
					this.client = null;
					progress?.Report("Łączenie z drukarką nie powiodło się spróbuj ponownie");
					isConnected = false;
				}
			}
			catch
			{
				// Any failure, including the TimeoutException after 2 seconds, drops the client
				// and rethrows to the caller.
				this.client?.Dispose();
				this.client = null;
				throw;
			}
			return isConnected;
		}

		public string SendData(byte[] data)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data", "Brak danych do wysłania");
			}
			try
			{
				if (this.client?.Connected ?? false)
				{
					NetworkStream networkStream = this.client.GetStream();
					networkStream.Write(data, 0, data.Length);
					// A blocking Read that waits longer than 5000 ms throws an IOException that
					// wraps a SocketException with TimedOut. The catch below checks for that case.
					networkStream.ReadTimeout = 5000;
					int waitCount = 0;
					if (!networkStream.CanRead)
					{
						this.isLastSendDataSucceeded = true;
						return null;
					}
					byte[] buffer = new byte[1024];
					StringBuilder response = new StringBuilder();
					int bytesRead = 0;
					while (true)
					{
						// Once part of a response has arrived, this waits in 5 ms sleeps for more.
						// The counter is never reset, so after about 200 empty checks (roughly one
						// second in total) ReadTimeoutException is thrown, and the catch below
						// returns null.
						if (response.Length > 0 && !networkStream.DataAvailable)
						{
							if (waitCount > 200)
							{
								throw new ReadTimeoutException();
							}
							Thread.Sleep(5);
							waitCount++;
							continue;
						}
						bytesRead = networkStream.Read(buffer, 0, buffer.Length);
						// Zero bytes read means the peer closed the connection.
						if (bytesRead == 0)
						{
							return null;
						}
						response.Append(Encoding.ASCII.GetString(buffer, 0, bytesRead));
						// A response counts as complete when the chunk just read ends with ETX and
						// nothing more is queued.
						if (!networkStream.DataAvailable && buffer[bytesRead - 1] == ConstFlags.ETX)
						{
							this.isLastSendDataSucceeded = true;
							return response.ToString();
						}
					}
				}
			}
			catch (Exception ex)
			{
				SocketException socketException = ex as SocketException;
				// Only socket timeouts, whether direct or wrapped, mark the link as failed. Other
				// errors are written to the console and the method yields null.
				if ((socketException != null && socketException.SocketErrorCode == SocketError.TimedOut) || ((socketException = (ex.InnerException as SocketException)) != null && socketException.SocketErrorCode == SocketError.TimedOut))
				{
					this.isLastSendDataSucceeded = false;
				}
				Console.WriteLine(ex.Message);
			}
			return null;
		}

		private async Task ConnectAsync(IPEndPoint local, IPAddress remote, int port, TimeSpan timeout)
		{
			TcpClient localClient = null;
			try
			{
				localClient = new TcpClient(local);
				Task connectTask = localClient.ConnectAsync(remote, port);
				using (CancellationTokenSource timeoutCancellation = new CancellationTokenSource())
				{
					Task timeoutTask = Task.Delay(timeout, timeoutCancellation.Token);
					if ((await Task.WhenAny(new Task[]
					{
						connectTask,
						timeoutTask
					})) != connectTask)
					{
						localClient.Dispose();
						// Observes the abandoned connect task's exception so that a later failure
						// is not left unobserved.
						connectTask.ContinueWith(delegate(Task task)
						{
							Exception exception = task.Exception;
						}, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.NotOnRanToCompletion, TaskScheduler.Default);
						throw new TimeoutException();
					}
					// Stops the pending delay once the connect has finished first. Awaiting
					// connectTask then surfaces any connection error.
					timeoutCancellation.Cancel();
					await connectTask;
				}
			}
			catch
			{
				localClient?.Dispose();
				throw;
			}
			this.client = localClient;
		}

		protected virtual void Dispose(bool disposing)
		{
			// Repeated calls do nothing.
			if (this.isDisposed)
			{
				return;
			}
			if (disposing)
			{
				this.client?.Close();
				this.client?.Dispose();
			}
			this.client = null;
			this.isDisposed = true;
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		private bool isLastSendDataSucceeded = true;

		private TcpClient client;

		private bool isDisposed;
	}
}
