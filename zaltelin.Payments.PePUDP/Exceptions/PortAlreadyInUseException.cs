/*
 * Exception carrying a message about a port that is already in use.
 */
using System;

namespace zaltelin.Payments.PePUDP.Exceptions
{
    public class PortAlreadyInUseException : Exception
    {
        public PortAlreadyInUseException(string message) : base(message)
        {
        }
    }
}
