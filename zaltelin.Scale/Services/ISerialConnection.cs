/*
 * Abstracts the serial port so the scale services receive any connection through the factory.
 * ReadAsync returns at most maximumBytes bytes within the timeout.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace zaltelin.Scale.Services
{
    public interface ISerialConnection : IDisposable
    {
        bool IsOpen { get; }

        void Open();
        void Close();
        void Write(byte[] buffer);
        /// <summary>
        /// The system implementation returns fewer bytes, possibly none, when the timeout runs out.
        /// </summary>
        Task<byte[]> ReadAsync(int maximumBytes, int timeoutMilliseconds, CancellationToken cancellationToken = default);
        void DiscardInBuffer();
    }

    public interface ISerialConnectionFactory
    {
        IReadOnlyList<string> GetPortNames();
        Task<bool> RequestPermissionAsync(string portName, CancellationToken cancellationToken = default);
        ISerialConnection Create(string portName, BaudRate rate, ConnectionParameters parameters);
    }
}
