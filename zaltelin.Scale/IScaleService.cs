/*
 * Declares the serial settings and the contract that both scale services implement.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using zaltelin.Scale.Services;

namespace zaltelin.Scale
{
    /// <summary>
    /// Each value equals its baud rate, so the factory passes it to the port by casting. The extra
    /// names are aliases of 9600.
    /// </summary>
    public enum BaudRate
    {
        _2400 = 2400,
        _4800 = 4800,
        _9600 = 9600,
        Baud_9600 = _9600,
        BaudRate_9600 = _9600,
        _19200 = 19200,
        _38400 = 38400,
        _57600 = 57600,
        _115200 = 115200,
    }

    /// <summary>
    /// Names read as parity, data bits and stop bits. SystemSerialConnectionFactory maps E, o and n
    /// to even, odd and no parity.
    /// </summary>
    public enum ConnectionParameters
    {
        E81 = 0,
        n81 = 1,
        o81 = 2,
        E71 = 3,
        o71 = 4,
        n71 = 5,
        NO_PARITY_7BIT_DATA_1STOP = n71,
        EightNone1 = n81,
    }

    public interface IScaleService
    {
        event Action<WeightResult?>? WeightRecived;

        bool Initialize(string portName, BaudRate rate = BaudRate._9600, ConnectionParameters parameters = ConnectionParameters.n81);
        void Close();
        bool IsOpen();
        bool ReConnect();

        Task<bool> ValidateConnection();
        Task<decimal> WaitUntilStable(CancellationToken cancellationToken = default, int delay = 400);

        void Zero();
        void Tare();
    }
}
