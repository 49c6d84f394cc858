/*
 * Wraps one scale driver and forwards calls to it. The driver is chosen from keyed services by
 * scale model when Initialize runs. Before Initialize, IsOpen and ValidateConnection report false,
 * Close does nothing, and WaitUntilStable throws NotInitializedException.
 */
using zaltelin.Scale;
using zaltelin.Scale.Models;
using zaltelin.Scale.Services;
using Microsoft.Extensions.DependencyInjection;
using Lorvomex.Detal.Common.Application.Models;
using Lorvomex.Detal.Common.Infrastructure.Interfaces;

namespace Lorvomex.Detal.Common.Infrastructure.Services
{
    public class DetalScaleService(
        IServiceProvider serviceProvider) : IDetalScaleService
    {
        /// <summary>
        /// Replaced on every Initialize call. The previous driver is not closed here, so callers
        /// close it first, as ConnectionsInfoService does.
        /// </summary>
        private IScaleService scaleService;

        /// <summary>
        /// Handlers attach to whichever driver is current when they are added, so they stay with
        /// that driver if a later Initialize picks another.
        /// </summary>
        public event Action<WeightResult> WeightRecived
        {
            add { scaleService.WeightRecived += value; }
            remove { scaleService.WeightRecived -= value; }
        }

        public void Close()
        {
            scaleService?.Close();
        }

        public bool Initialize(ScaleSettingsModel.ScaleModelType scaleModel, string portName, zaltelin.Scale.BaudRate rate = zaltelin.Scale.BaudRate.Baud_9600, zaltelin.Scale.ConnectionParameters parameters = zaltelin.Scale.ConnectionParameters.NO_PARITY_7BIT_DATA_1STOP)
        {
            // Only Fawag_2048P and Elzab_SD map to a driver key; any other model, Fake included,
            // throws NotSupportedException.
            if (scaleModel == ScaleSettingsModel.ScaleModelType.Fawag_2048P)
            {
                scaleService = serviceProvider.GetKeyedService<IScaleService>("Fawag");
            }
            else if (scaleModel == ScaleSettingsModel.ScaleModelType.Elzab_SD)
            {
                scaleService = serviceProvider.GetKeyedService<IScaleService>("Elzab");
            }
            else
            {
                throw new NotSupportedException($"{scaleModel} is not supported");
            }
            return scaleService.Initialize(portName, rate, parameters);
        }

        public bool IsOpen()
        {
            return scaleService?.IsOpen() ?? false;
        }

        public Task<bool> ValidateConnection()
        {
            return scaleService?.ValidateConnection() ?? Task.FromResult(false);
        }

        public Task<decimal> WaitUntilStable(CancellationToken cancellationToken = default, int delay = 400)
        {
            if (scaleService is null)
            {
                throw new NotInitializedException();
            }
            return scaleService.WaitUntilStable(cancellationToken, delay);
        }
    }
}
