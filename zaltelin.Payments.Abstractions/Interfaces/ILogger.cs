/*
 * Logging contract with four severity levels; one LogError overload also takes an Exception.
 */
using System;

namespace zaltelin.Payments.Abstractions.Interfaces
{
    public interface ILogger
    {
        void LogDebug(string msg);
        void LogInfo(string msg);
        void LogWarning(string msg);
        void LogError(string msg);
        void LogError(Exception exc, string msg);
    }
}
