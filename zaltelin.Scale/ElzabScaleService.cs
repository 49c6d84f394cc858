/*
 * Talks to a scale through the base connection, decoding replies with ElzabMessageParseService.
 * ValidateConnection sends a fixed command and accepts a single 0x1D byte as the reply.
 * WaitUntilStable repeatedly sends another command, reads up to 11 bytes and returns the first
 * weight that passes CheckResult. Both methods use the busy flag, so a call waits while the other
 * has set it. Zero and Tare are not supported and throw.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using zaltelin.Scale.Services;

namespace zaltelin.Scale
{
    public class ElzabScaleService : BaseScaleService, IScaleService
    {
        /// <summary>
        /// Set for the length of a port exchange. A waiting call polls it every 10 ms.
        /// </summary>
        private bool busy = false;

        public ElzabScaleService(ILogger<FawagScaleService> logger)
            : this(logger, new SystemSerialConnectionFactory())
        {
        }

        public ElzabScaleService(ILogger<FawagScaleService> logger, ISerialConnectionFactory serialConnectionFactory)
            : base(logger, new ElzabMessageParseService(), serialConnectionFactory)
        {
        }

        public async Task<bool> ValidateConnection()
        {
            while (busy)
            {
                await Task.Delay(10);
            }

            try
            {
                busy = true;

                // A port that was never initialized or is closed yields false without
                // reconnecting. Any exception is logged and also yields false.
                if (serialPort is not null && serialPort.IsOpen)
                {
                    serialPort.DiscardInBuffer();
                    serialPort.Write(new byte[] { 0x1B, 0x4D, 0x03, 0x66, 0x0A });

                    byte[] bytes = await serialPort.ReadAsync(64, 1000);

                    return bytes.Length == 1 && bytes[0] == 0x1D;
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Błąd podczas próby połączenia");
            }
            finally
            {
                busy = false;
            }

            return false;
        }

        public async Task<decimal> WaitUntilStable(CancellationToken cancellationToken = default, int delay = 400)
        {
            while (busy)
            {
                await Task.Delay(10, cancellationToken);
                if (cancellationToken.IsCancellationRequested)
                {
                    return 0m;
                }
            }

            try
            {
                busy = true;

                CheckConnection();
                // Drops stale bytes so the first read starts with a fresh reply.
                serialPort!.DiscardInBuffer();

                while (true)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    serialPort!.Write(new byte[] { 0x1B, 0x4D, 0x03, 0x82, 0x0A });

                    // The timeout is at least one second and otherwise three delays: delay 400
                    // gives 1200 ms and delay 200 gives 1000 ms. A timeout returns the bytes read
                    // so far, which then fail IsValid.
                    byte[] buffer = await serialPort.ReadAsync(11, Math.Max(1000, delay * 3), cancellationToken);

                    if (!messageParserService.IsValid(buffer))
                    {
                        logger.LogDebug($"Otrzymano nieprawidłowe dane {messageParserService.ParseUnknownMessage(buffer)}");
                        await Task.Delay(delay, cancellationToken);
                        continue;
                    }

                    WeightResult result = GetResult(buffer);

                    // Unstable, zero or negative readings loop again after the delay. The loop
                    // ends on a final weight or on an exception, including
                    // OperationCanceledException on cancellation.
                    if (CheckResult(result))
                    {
                        serialPort.DiscardInBuffer();

                        return result.Weight!.Value;
                    }

                    await Task.Delay(delay, cancellationToken);
                }
            }
            finally
            {
                busy = false;
            }

            return 0m;
        }

        public void Zero() => throw new NotSupportedException();

        public void Tare() => throw new NotSupportedException();
    }
}
