/*
 * Holds the serial connection, parser and logger that the scale services share. Initialize must
 * run before anything that uses the port: it replaces any earlier connection with a new one from
 * the factory and opens it. Before each exchange, derived classes call CheckConnection, which
 * reopens a closed port through ReConnect. They then pass received frames to GetResult, which
 * parses them with the injected parser and raises WeightRecived, and use CheckResult to decide
 * whether a reading is final.
 */
using System;
using Microsoft.Extensions.Logging;
using zaltelin.Scale.Exceptions;
using zaltelin.Scale.Models;
using zaltelin.Scale.Services;

namespace zaltelin.Scale
{
    public abstract class BaseScaleService
    {
        /// <summary>
        /// Null until Initialize runs. Close keeps the object, so ReConnect can reopen the same
        /// port.
        /// </summary>
        protected ISerialConnection? serialPort;
        protected readonly ILogger logger;
        protected readonly IMessageParserService messageParserService;
        private readonly ISerialConnectionFactory serialConnectionFactory;

        public event Action<WeightResult?>? WeightRecived;

        protected BaseScaleService(ILogger logger,
                                   IMessageParserService messageParserService,
                                   ISerialConnectionFactory serialConnectionFactory)
        {
            this.logger = logger;
            this.messageParserService = messageParserService;
            this.serialConnectionFactory = serialConnectionFactory;
        }

        public bool Initialize(string portName, BaudRate rate = BaudRate._9600, ConnectionParameters parameters = ConnectionParameters.n81)
        {
            // Disposes the previous connection so a repeated Initialize does not leave the old
            // port open. An exception thrown by Open reaches the caller.
            serialPort?.Dispose();
            serialPort = serialConnectionFactory.Create(portName, rate, parameters);
            serialPort.Open();

            if (serialPort.IsOpen)
            {
                logger.LogDebug($"Pomyślnie nawiązano połączenie na porcie {portName}");

                return true;
            }
            else
            {
                logger.LogError($"Nie udało się nawiązać połączenia na porcie {portName}");

                return false;
            }
        }

        public void Close()
        {
            if (serialPort?.IsOpen == true)
            {
                serialPort.Close();

                logger.LogDebug($"Pomyślnie zamknięto połączenie");
            }
            else
            {
                logger.LogDebug($"Nie ma otwartego połączenia");
            }
        }

        public bool IsOpen()
        {
            return serialPort?.IsOpen == true;
        }

        public bool ReConnect()
        {
            if (serialPort is null)
            {
                throw new NotInitializedException();
            }

            serialPort.Open();

            return serialPort.IsOpen;
        }

        protected void CheckConnection()
        {
            if (serialPort is null)
            {
                throw new NotInitializedException();
            }
            else if (!serialPort.IsOpen)
            {
                if (!ReConnect())
                {
                    throw new CannotConnectException();
                }
            }
        }

        /// <summary>
        /// Raises WeightRecived for every parsed frame, so subscribers also see unstable or
        /// unsuccessful readings.
        /// </summary>
        protected WeightResult GetResult(byte[] bytes)
        {
            WeightResult result = messageParserService.ReadWeight(bytes);
            WeightRecived?.Invoke(result);

            return result;
        }

        /// <summary>
        /// Accepts a reading only when it succeeded, is stable and is above zero, so a zero or
        /// negative weight is never final.
        /// </summary>
        protected bool CheckResult(WeightResult result)
        {
            return result.IsSucced && result.Weight is not null && result.Weight > 0 && result.Stable;
        }
    }
}
