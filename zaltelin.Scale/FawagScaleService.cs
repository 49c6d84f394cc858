/*
 * Drives a scale through the base connection, parsing replies with FawagMessageParseService.
 * ValidateConnection and each WaitUntilStable poll send the single byte 0x05 and read up to 10
 * bytes. A reply that passes the parser's frame check counts as a live connection. WaitUntilStable
 * keeps polling until CheckResult accepts a weight, and the busy flag makes these two methods wait
 * for each other. Zero and Tare check the connection and write fixed three-byte commands without
 * reading a reply.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using zaltelin.Scale.Services;

namespace zaltelin.Scale
{
    public class FawagScaleService : BaseScaleService, IScaleService
    {
        /// <summary>
        /// Set while a query and its reply use the port. Other query calls poll it every 10 ms.
        /// </summary>
        private bool busy = false;

        public FawagScaleService(ILogger<FawagScaleService> logger)
            : this(logger, new SystemSerialConnectionFactory())
        {
        }

        public FawagScaleService(ILogger<FawagScaleService> logger, ISerialConnectionFactory serialConnectionFactory)
            : base(logger, new FawagMessageParseService(), serialConnectionFactory)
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

                if (serialPort is not null && serialPort.IsOpen)
                {
                    serialPort.DiscardInBuffer();
                    serialPort.Write(new byte[] { 0x05 });

                    byte[] bytes = await serialPort.ReadAsync(10, 1000);

                    return messageParserService.IsValid(bytes);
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
            // Cancellation during this wait ends the call, either because the delay throws or
            // because the check returns 0.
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
                serialPort!.DiscardInBuffer();

                while (true)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    serialPort!.Write(new byte[] { 0x05 });

                    // Ten bytes is the whole frame length the parser accepts. The timeout is
                    // max(1000, 3 × delay), which is 1200 ms with the default 400.
                    byte[] buffer = await serialPort.ReadAsync(10, Math.Max(1000, delay * 3), cancellationToken);

                    if (!messageParserService.IsValid(buffer))
                    {
                        logger.LogDebug($"Otrzymano nieprawidłowe dane {messageParserService.ParseUnknownMessage(buffer)}");
                        await Task.Delay(delay, cancellationToken);

                        continue;
                    }

                    WeightResult result = GetResult(buffer);

                    if (CheckResult(result))
                    {
                        // Clears anything the scale sent after the accepted frame so a later
                        // exchange starts clean.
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

            return 0;
        }

        /// <summary>
        /// Unlike the query methods, this may reopen a closed port through CheckConnection, and it
        /// throws if the port cannot be opened.
        /// </summary>
        public void Zero()
        {
            CheckConnection();

            serialPort!.Write(new byte[] { 0x42, 0x0D, 0x0A });
        }

        public void Tare()
        {
            CheckConnection();

            serialPort!.Write(new byte[] { 0x54, 0x0D, 0x0A });
        }
    }
}
