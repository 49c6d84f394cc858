/*
 * Adapts a Microsoft.Extensions.Logging logger to the payments library's ILogger interface,
 * forwarding each call to the matching level, with LogInfo mapped to LogInformation.
 */
using Microsoft.Extensions.Logging;
using zaltelin.Payments.Abstractions.Interfaces;


namespace Lorvomex.Detal.Common.Infrastructure.Services;

public class TerminalConnectionLogger : zaltelin.Payments.Abstractions.Interfaces.ILogger
{
    private readonly Microsoft.Extensions.Logging.ILogger _logger;
    public TerminalConnectionLogger(Microsoft.Extensions.Logging.ILogger logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Each msg is passed on as a message template, so any braces inside it are read as
    /// placeholders.
    /// </summary>
    public void LogDebug(string msg)
    {
        _logger.LogDebug(msg);
    }

    public void LogError(string msg)
    {
        _logger.LogError(msg);
    }

    public void LogError(Exception exc, string msg)
    {
        _logger.LogError(exc, msg);
    }

    public void LogInfo(string msg)
    {
        _logger.LogInformation(msg);
    }

    public void LogWarning(string msg)
    {
        _logger.LogWarning(msg);
    }
}
