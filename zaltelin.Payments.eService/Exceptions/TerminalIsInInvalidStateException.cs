/*
 * Exception that only passes its message to the base Exception.
 */
using System;

namespace zaltelin.Payments.eService.Exceptions
{
    public class TerminalIsInInvalidStateException : Exception
    {
        public TerminalIsInInvalidStateException(string message) : base(message)
        {

        }
    }
}
