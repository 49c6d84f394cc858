/*
 * Exception with a message only, thrown by the TCP service when the chosen local port is already
 * taken.
 */
using System;

namespace zaltelin.Fiscalization.ElzabSTX.Exceptions
{
    public class PortAlreadyInUseException : Exception
    {
        public PortAlreadyInUseException(string message) : base(message) { }
    }
}
