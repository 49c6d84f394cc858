/*
 * Contract for a serial-port scale: it is initialized with a model, port and line settings, raises
 * WeightRecived with readings, and can wait for a stable weight.
 */
using zaltelin.Scale;
using zaltelin.Scale.Services;
using System;
using System.Threading;
using System.Threading.Tasks;
using Lorvomex.Detal.Common.Application.Models;

namespace Lorvomex.Detal.Common.Infrastructure.Interfaces
{
    public interface IDetalScaleService
    {
        event Action<WeightResult>? WeightRecived;
        bool IsOpen();
        void Close();
        Task<decimal> WaitUntilStable(CancellationToken cancellationToken = default, int delay = 400);
        /// <summary>
        /// Baud rate defaults to 9600 and framing defaults to eight-none-one.
        /// </summary>
        bool Initialize(ScaleSettingsModel.ScaleModelType scaleModel, string portName, BaudRate rate = BaudRate.BaudRate_9600, ConnectionParameters parameters = ConnectionParameters.EightNone1);
        Task<bool> ValidateConnection();
    }
}
