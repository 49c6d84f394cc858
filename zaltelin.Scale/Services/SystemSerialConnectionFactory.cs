/*
 * Implements the connection abstraction on System.IO.Ports.SerialPort. The factory lists port
 * names, grants permission unconditionally, and maps the BaudRate and ConnectionParameters values
 * onto a SerialPort with one stop bit. The wrapper forwards open, close, write and discard calls.
 * It adds a timed read that gathers a reply arriving in chunks.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace zaltelin.Scale.Services
{
    public sealed class SystemSerialConnectionFactory : ISerialConnectionFactory
    {
        public IReadOnlyList<string> GetPortNames()
        {
            return SerialPort.GetPortNames().OrderBy(x => x).ToList();
        }

        public Task<bool> RequestPermissionAsync(string portName, CancellationToken cancellationToken = default)
        {
            return Task.FromResult(true);
        }

        public ISerialConnection Create(string portName, BaudRate rate, ConnectionParameters parameters)
        {
            // The defaults are no parity and 8 data bits. n81 and its alias EightNone1 have no
            // case, so they use these defaults.
            Parity parity = Parity.None;
            int dataBits = 8;

            switch (parameters)
            {
                case ConnectionParameters.E81:
                    parity = Parity.Even;
                    break;
                case ConnectionParameters.o81:
                    parity = Parity.Odd;
                    break;
                case ConnectionParameters.E71:
                    parity = Parity.Even;
                    dataBits = 7;
                    break;
                case ConnectionParameters.n71:
                    dataBits = 7;
                    break;
                case ConnectionParameters.o71:
                    parity = Parity.Odd;
                    dataBits = 7;
                    break;
            }

            // The enum value is the rate itself, so the cast yields, for example, 9600.
            return new SystemSerialConnection(new SerialPort(portName, (int)rate, parity, dataBits, StopBits.One));
        }
    }

    internal sealed class SystemSerialConnection : ISerialConnection
    {
        private readonly SerialPort serialPort;

        public SystemSerialConnection(SerialPort serialPort)
        {
            this.serialPort = serialPort;
        }

        public bool IsOpen => serialPort.IsOpen;

        public void Open()
        {
            serialPort.Open();
        }

        public void Close()
        {
            serialPort.Close();
        }

        public void Write(byte[] buffer)
        {
            serialPort.Write(buffer, 0, buffer.Length);
        }

        public async Task<byte[]> ReadAsync(int maximumBytes, int timeoutMilliseconds, CancellationToken cancellationToken = default)
        {
            byte[] buffer = new byte[maximumBytes];
            int bytesRead = 0;

            using CancellationTokenSource timeout = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            // The linked source cancels on either the caller's token or the timeout.
            timeout.CancelAfter(timeoutMilliseconds);

            // A timeout is swallowed and the bytes read so far are returned. Cancellation by the
            // caller's token propagates as OperationCanceledException.
            try
            {
                // Keeps reading while the port keeps delivering: after each chunk it waits 20 ms
                // and stops once nothing more is pending, which joins a frame split across reads.
                // A 10-byte frame arriving as 6 bytes and then 4 returns all 10.
                while (bytesRead < maximumBytes)
                {
                    int count = await serialPort.BaseStream.ReadAsync(buffer, bytesRead, maximumBytes - bytesRead, timeout.Token).ConfigureAwait(false);
                    // A zero-byte read ends the loop as end of stream.
                    if (count == 0)
                    {
                        break;
                    }

                    bytesRead += count;
                    await Task.Delay(20, timeout.Token).ConfigureAwait(false);

                    if (serialPort.BytesToRead == 0)
                    {
                        break;
                    }
                }
            }
            catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
            {
            }

            // A full buffer is returned as it is; otherwise the method returns a trimmed copy,
            // which is empty if nothing arrived.
            if (bytesRead == buffer.Length)
            {
                return buffer;
            }

            byte[] resultBuffer = new byte[bytesRead];
            Array.Copy(buffer, resultBuffer, bytesRead);

            return resultBuffer;
        }

        public void DiscardInBuffer()
        {
            serialPort.DiscardInBuffer();
        }

        public void Dispose()
        {
            serialPort.Dispose();
        }
    }
}
